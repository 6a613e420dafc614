/*
 * Keeps a list of web page resources in step with the shared resource stream and edits them
 * through one details view model. After login, a half-second sampled subscription keeps only URL
 * resources and, while the section is selected, rebuilds the item list on the UI thread. Selecting
 * items loads them into the details view model. Leaving unsaved edits first goes through a
 * save-or-discard dialog. Saves and deletes go through the web pages service, and change tracking
 * is switched off while items are replaced or disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DynamicData;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Resources.WebPages;

internal class WebPagesConfigVm: NavigationBaseVm<WebPageItemVm>
{

    /// <summary>
    /// Latest URL-type resources from the stream; Load rebuilds the item list from this snapshot.
    /// </summary>
    private IEnumerable<ResourceModel>? _resourceModels;
    /// <summary>
    /// Set by Handle when navigating to a specific item, so the next sampled stream value does not
    /// rebuild the list and undo that selection.
    /// </summary>
    private bool _navigationalUpdate;
    private IDisposable? _disposable;
    private readonly IWebPagesService _webPagesService;
    /// <summary>
    /// Items awaiting the delete confirmation; ExecuteRemoveItemCommand fills it and
    /// ExecuteDialogYesCommand consumes it.
    /// </summary>
    private List<WebPageItemVm>? _itemsToBeDeletedList;
    private readonly IResourceService _resourceService;
    private readonly ISystemLogger? _logger;

    public WebPagesConfigVm(IResourceService resourceService, IWebPagesService webPagesService) :base()
    {
        _resourceService = resourceService;
        _logger = _loggerFactory.GetSystemLogger(LoggerCategory.ConfigLogger);
        DisplayName = "Web Pages";
        IconKey = ConfigIconKeys.WebPages;
        SectionCategory = SectionCategory.Resources;
        Order = 6;
        _webPagesService = webPagesService;
        TrackErrors = true;
        // Init runs before DetailsVm exists. DetailsVm then shares this view model's Save and
        // Cancel commands, so its buttons drive the Save and Reset overrides below.
        Init();
        DetailsVm = new WebdetailsVm(_webPagesService, resourceService) { CancelCommand = CancelCommand, SaveCommand = SaveCommand }; 
        RegisterProp(); 
    }

    public WebdetailsVm DetailsVm { get; }
  
    public void RegisterProp()
    {
        RegisterObject(DetailsVm, false);
    }

    protected override void OnLogin()
    {
        _disposable = new System.Reactive.Disposables.CompositeDisposable();
        base.OnLogin();
        // InitializeData stores the stream subscription in _disposable, which OnLogout and Dispose
        // dispose.
        InitializeData();
    }

    protected override void OnLogout()
    {
        _disposable?.Dispose();
        base.OnLogout();
    }

    private void InitializeData()
    {
        // Sample emits at most the latest resource list per 500 ms window, so bursts of updates
        // cause one rebuild. _resourceModels is refreshed even when the section is not selected,
        // so a later Handle call can Load current data.
        _disposable = _resourceService.ResourceStream.Sample(TimeSpan.FromMilliseconds(500)).Subscribe(s =>
        {
            _resourceModels = s.Where(k => k.ResourceType == ResourceType.Url).ToList();
            if (IsSelected)
            {
                if (_navigationalUpdate)
                {
                    _navigationalUpdate = false;
                    return;
                }
                // Sample delivers values off the UI thread by default, so Load, which touches
                // bound collections, is queued on the dispatcher.
                Application.Current?.Dispatcher?.BeginInvoke((System.Action)Load);
            }
        });
    }

    private void Cleanup()
    {
        Dispose();
    }

    public override bool CanHandle(object context)
    {
        return (context is ConfigTypeEnum configType) && (configType == ConfigTypeEnum.Url);
    }

    public override async Task Handle(object metaInfo)
    {
        // The navigation audit entry is written before the selection check, so it is logged even
        // when the section is not selected.
        await _auditLogger.Log("ConfigWebPages", "Navigation", "Click", $"Clicked to: {"Webpages"}");

        if (!IsSelected) return;
        if (metaInfo is Guid id)
        {
            // The flag is set before the lookup, so it suppresses the next stream-driven reload
            // whether or not the id matches an item.
            _navigationalUpdate = true;
            var vm = ItemsCollection.FirstOrDefault(v => v.ResourceModel.Id == id);
            if (vm == null)
            {
                return;
            }

            foreach (var itemVm in ItemsCollection)
            {
                itemVm.IsSelected = false;
            }

            vm.IsSelected = true;
            LoadSelectedItems();
        }
        else
        {
            Load();
        }
    }

    /// <summary>
    /// Rebuilds the items from _resourceModels, restores the selection, then re-attaches the
    /// filtered collection view.
    /// </summary>
    private void Load()
    {
        if (_resourceModels?.Any() is true)
        {
            // Each item view model gets the shared commands and is registered with false, the same
            // flag used when collection tracking is switched back on below.
            var weblinkVms = _resourceModels.Select(v =>
            {
                var vm = new WebPageItemVm();
                vm.Load(v);
                vm.RemoveItemCommand = RemoveItemCommand;
                vm.SelectItemCommand = SelectItemCommand;
                vm.MultiSelectCommand = MultiSelectCommand;
                RegisterObject(vm, false);
                return vm;
            }).OrderBy(v => v.Name).ToList();

            // Collection tracking is switched with true while old items are disposed and replaced,
            // and switched back with false once the new list and selection are in place.
            RegisterCollection(ItemsCollection, true);
            ItemsCollection.ForEach(v => { v.Dispose(); });
            ItemsCollection.Clear();

            if (weblinkVms.Any())
            {
                ItemsCollection.AddRange(weblinkVms);
                // Keeps the previous selection across a rebuild. For example, if A and B were
                // selected and only B is still present, B alone is selected. If neither remains,
                // the first item by name is selected.
                var selectedIds = DetailsVm.SelectedItems?.Select(v=>v.Id)?.ToList();
                if (selectedIds!= null && selectedIds.Any())
                {
                    var vms = weblinkVms.Where(item => selectedIds.Contains(item.Id)).ToList();
                    if (vms.Any())
                    {
                        vms.ForEach(item => item.IsSelected = true);
                    }
                    else
                    {
                        weblinkVms.First().IsSelected = true;
                    }
                }
                else
                {
                    weblinkVms.First().IsSelected = true;
                }
            }
        }
        else
        {
            // With no URL resources, items and the details selection are both emptied, and
            // LoadSelectedItems then hides the details section.
            ItemsCollection.ForEach(v => { v.Dispose(); });
            ItemsCollection.Clear();
            DetailsVm.SelectedItems?.Clear();
        }

        LoadSelectedItems();
        // Change status is reset after selection is restored, so rebuilding the list does not
        // itself count as an unsaved edit.
        ResetChangeStatus();
        RegisterCollection(ItemsCollection, false);
        ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        ItemCollectionView.Filter = o =>
        {
            // A null FilterText acts as empty, matching every item with a non-null name. Items
            // whose name is null never pass the filter.
            return o is WebPageItemVm vm && (vm.Name?.Contains(FilterText ?? string.Empty, StringComparison.OrdinalIgnoreCase) ?? false);
        };
    }

    private ICommand? _multiSelectCommand;

    public ICommand MultiSelectCommand => _multiSelectCommand ??= new DelegateCommand<WebPageItemVm>(ExecuteMultiSelectCommand);

    /// <summary>
    /// Toggles one item in a multi-selection. If there are unsaved edits and the dialog is
    /// cancelled, the item is forced to unselected instead of toggled.
    /// </summary>
    private async void ExecuteMultiSelectCommand(WebPageItemVm vm)
    {
        try
        {
            if (IsDirty)
            {
                var canProceed = await ProcessDirtyData();
                if (!canProceed)
                {
                    vm.IsSelected = false;
                    return;
                }
            }

            vm.IsSelected = !vm.IsSelected;
            LoadSelectedItems();
        }
        catch (Exception)
        {
        }
    }

    private ICommand? _selectItemCommand;

    public ICommand SelectItemCommand => _selectItemCommand ??= new DelegateCommand<WebPageItemVm>(ExecuteSelectItemCommand);

    /// <summary>
    /// Does nothing when the clicked item is already the only one shown in the details. Otherwise
    /// it clears every selection and selects just this item.
    /// </summary>
    public async void ExecuteSelectItemCommand(WebPageItemVm vm)
    {
        try
        {
            if (DetailsVm.AreMultipleSelected || vm.ResourceModel.Id != DetailsVm.WebPageItemVm.Id)
            {
                if (IsDirty)
                {
                    var canProceed = await ProcessDirtyData();
                    if (!canProceed)
                    {
                        return;
                    }
                }

                _itemsCollection.ToList().ForEach(v => v.IsSelected = false);
                vm.IsSelected = true;
                LoadSelectedItems();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns false only when the dialog result is null, meaning cancel. Callers then keep the
    /// current selection. A true result saves without the spinner; a false result discards edits
    /// through Reset.
    /// </summary>
    public async Task<bool> ProcessDirtyData()
    {
        _tcs = new TaskCompletionSource<bool?>();
        ShowDialog(SaveDialogVm);

        // _tcs is completed outside this method, by whatever handles the dialog choice, and is
        // cleared afterwards so a later call starts fresh.
        var result = await _tcs.Task;
        _tcs = null;
        HideDialog(SaveDialogVm);

        if (!result.HasValue)
        {
            return false;
        }

        if (result.Value)
        {
            await Save(true);
        }
        else
        {
            Reset(true);
        }

        return true;
    }

    public void LoadSelectedItems()
    {
        var selected = _itemsCollection.Where(v => v.IsSelected).ToArray();
        if (selected.Any())
        {
            DetailsVm.Load(selected);
            // Loading the selection into DetailsVm is not treated as an edit.
            ResetChangeStatus();
        }
        else
        {
            // With nothing selected, the details section is hidden rather than loaded empty.
            DetailsVm.ShowDetailSection = false;
        }
    }

    protected override void ExecuteAddItemCommand()
    {
        // When the list is empty, DetailsVm is registered again before the first new item is
        // loaded into it.
        if (!_itemsCollection.Any())
        {
            RegisterObject(DetailsVm, false);
        }

        var vm = new WebPageItemVm();
        // The new model has an empty Id, which makes Save create it and lets Reset remove it if
        // the edit is discarded.
        vm.Load(new ResourceModel() { Visible = true, ResourceType = ResourceType.Url });
        vm.SetName(GetUniqueName("weblink"));
        vm.RemoveItemCommand = RemoveItemCommand;
        vm.SelectItemCommand = SelectItemCommand;
        vm.MultiSelectCommand = MultiSelectCommand;
        _itemsCollection.Add(vm);

        foreach (var itemVm in _itemsCollection)
        {
            itemVm.IsSelected = false;
        }
        SelectedItem = vm;
        vm.IsSelected = true;
        DetailsVm.Load(new[] { vm });
    }

    /// <summary>
    /// Appends the smallest free counter starting at 1, compared case-sensitively. With weblink1
    /// and weblink3 present, 1 is taken and 2 is free, giving weblink2.
    /// </summary>
    private string GetUniqueName(string name)
    {
        var i = 1;
        while (_itemsCollection.Any(v => v.Name == $"{name}{i}"))
        {
            i++;
        }

        return $"{name}{i}";
    }

    protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
    {
        // A specific item passed in is deleted alone; otherwise the current details selection is
        // the delete list.
        _itemsToBeDeletedList = selected is WebPageItemVm vm? new List<WebPageItemVm> { vm } : DetailsVm.SelectedItems;
        var count = _itemsToBeDeletedList.Count;
        if (count > 0)
        {
            var name = _itemsToBeDeletedList.First().Name;
            string message = count == 1 ? string.Format(_localeService.GetLocaleString("deleteSingleWebPage"), name) : _localeService.GetLocaleString("deleteMultipleWebPage");
            message = message + "\n" + _localeService.GetLocaleString("deleteWebPageNote") + "\n";
            _confirmationDialogVm.Content = new AlertVm()
            {
                Content = message,
                OkContent = "Yes",
                CancelContent = "No"
            };

            // Deletion waits for the dialog's Yes, handled by ExecuteDialogYesCommand.
            ShowDialog(_confirmationDialogVm);
        }
    }

    protected override async void ExecuteDialogYesCommand()
    {
        try
        {
            HideDialog(_confirmationDialogVm);
            ShowGlobalSpinner = true;

            // Deletes run one at a time. An exception skips the remaining items and keeps the
            // list. Items are not removed from ItemsCollection here.
            foreach (var vm in _itemsToBeDeletedList)
            {
                await _webPagesService.DeleteWebPage(vm.Id);
            }

            _itemsToBeDeletedList = null;
            ShowGlobalSpinner = false;
        }
        catch (Exception ex)
        {
            _logger?.Error("Error deleting Webpage...", ex);
            ShowGlobalSpinner = false;
        }
    }

    public override async Task Save(bool suppressSpinner)
    {
        // Save(true) comes from ProcessDirtyData, where the dialog flow hides the spinner.
        ShowGlobalSpinner = !suppressSpinner;
        try
        {
            if (DetailsVm != null)
            {
                if (DetailsVm.AreMultipleSelected)
                {
                    var allSaved = true;
                    foreach (var v in DetailsVm.SelectedItems)
                    {
                        try
                        {
                            // Each item keeps its own name, link and interval, but visibility
                            // comes from the one shared IsVisible value in DetailsVm. A refresh
                            // interval of zero or less minutes is sent as the zero duration PT0M.
                            var webPage = new WebPageModel()
                            {
                                Id = v.ResourceModel.Id,
                                Name = v.ResourceModel.Name,
                                Description = v.ResourceModel.Description,
                                Visible = DetailsVm.IsVisible,
                                ShortcutNumber = v.ResourceModel.ShortcutNumberString,
                                RefreshInterval = v.ResourceModel.RefreshInterval.TotalMinutes > 0 ? v.ResourceModel.RefreshInterval.ToXmlString() : "PT0M",
                                UrlLink = v.ResourceModel.UrlLink,
                                AllowedContent = new List<string> { "Forms", "SameOrigin", "Scripts" }
                            };
                            // An empty Id marks an item never stored, so it is created rather than
                            // updated.
                            // A refused create or update counts as a failure, as for a single page.
                            if (webPage.Id == Guid.Empty)
                            {
                                var response = await _webPagesService.CreateWebPage(webPage);
                                allSaved &= response != null && response.Id != Guid.Empty;
                            }
                            else
                            {
                                allSaved &= await _webPagesService.UpdatedWebPage(webPage);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger?.Error("Error saving Webpage...", ex);
                            allSaved = false;
                        }
                    }
                    // One item failing does not stop the others, but change status is reset and
                    // the save audited only when every item succeeded.
                    if (allSaved)
                    {
                        ResetChangeStatus();
                        await AuditOnSave(false);
                    }
                }
                else
                {
                    var webPage = DetailsVm.GetWebPageModel();
                    // A link that is only the scheme prefix is not saved, and the method returns
                    // with nothing stored.
                    if (webPage.UrlLink == "http://")
                    {
                        ShowGlobalSpinner = false;
                        return;
                    }

                    var isAdded = false;
                    var result = false;

                    if (webPage.Id == Guid.Empty)
                    {
                        var response = await _webPagesService.CreateWebPage(webPage);
                        if (response != null && response.Id != Guid.Empty)
                        {
                            result = true;
                            // The stored Id is copied back to the item, so the next save updates
                            // this page instead of creating it again.
                            DetailsVm.WebPageItemVm.Id = response.Id;
                            isAdded = true;
                        }
                    }
                    else
                    {
                        result = await _webPagesService.UpdatedWebPage(webPage);
                    }

                    if (result)
                    {
                        // On success the details are reloaded before the change status is reset
                        // and the save audited.
                        DetailsVm.ReloadCommand.Execute(null);
                        ResetChangeStatus();
                        await AuditOnSave(isAdded);
                    }

                }
            }
        }
        catch (Exception e)
        {
            _logger?.Error("Error saving Webpage...", e);
        }

        ShowGlobalSpinner = false;
    }

    private async Task AuditOnSave(bool isAdded)
    {
        if (isAdded)
        {
            // The added-page audit entry uses the name currently shown in DetailsVm.
            await _auditLogger.Log("ConfigWebPages", "Modification", "Add", $"{"New Webpage"} : '{DetailsVm.Name}' added");
        }
        else
        {
            await _auditLogger.Log("ConfigWebPages", "Modification", "Update", $"{"Webpage(s)"} modified");
        }
    }
    /// <summary>
    /// Discards edits by dropping items never stored (empty Id) and reloading the details from what
    /// is still selected. If only a dropped item was selected, the details section is hidden.
    /// </summary>
    public override void Reset(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;
        var vms = _itemsCollection.Where(item => item.Id == Guid.Empty).ToList();
        if (vms.Any())
        {
            _itemsCollection.RemoveMany(vms);
        }

        LoadSelectedItems();
        ResetChangeStatus();
        ShowGlobalSpinner = false;
    }

    public override void Dispose()
    {
        // Tracking is switched with true before anything is disposed, as Load does before
        // disposing old items.
        RegisterCollection(ItemsCollection, true);
        RegisterObject(DetailsVm, true);

        _disposable?.Dispose();
        DetailsVm.Dispose();
        base.Dispose();
    }
}
