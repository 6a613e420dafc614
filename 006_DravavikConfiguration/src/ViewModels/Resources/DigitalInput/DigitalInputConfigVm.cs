/*
 * Runs the Digital Input section of the resource configuration. It keeps the digital-input
 * resources from the resource stream and rebuilds them into item view models sorted by name. It
 * shows those items through a collection view that can be filtered by name. A change to an item's
 * IsSelected goes through ItemVm_PropertyChanged into DetailsVm, which shows the selected items.
 * The shared _suppressChange flag lets this class change selection in bulk without that handler
 * reacting to each change. Save patches either each selected online resource with the shared
 * visibility flag, or the single model that DetailsVm holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.DigitalInput;

internal class DigitalInputConfigVm : ConfigSectionBaseVm
{
    private readonly IDigitalInputService _digitalInputService;
    private CollectionViewVisitor<DigitalInputItemVm> _collectionViewVisitor;
    private ICommand? _clearFilterTextCommand;
    /// <summary>
    /// Created on first access, so the same command instance is handed to every item that Load
    /// builds.
    /// </summary>
    private DelegateCommand<DigitalInputItemVm>? _singleSelectCommand;
    /// <summary>
    /// While true, ItemVm_PropertyChanged returns at once, so bulk IsSelected writes made here do
    /// not each reload DetailsVm.
    /// </summary>
    private bool _suppressChange;
    /// <summary>
    /// Holds the latest digital-input resources from ResourceStream; Load rebuilds the items from
    /// this list and does nothing while it is empty.
    /// </summary>
    private List<ResourceModel> _resourceModels = [];
    private readonly CompositeDisposable _disposables = [];
    private string _filterText = string.Empty;
    protected ObservableCollection<DigitalInputItemVm> _itemsCollection = [];
    private ICollectionView _itemsCollectionView;
    private bool _showGlobalSpinner;
    private bool _selectAll;
    private ICommand? _navigateToDeviceCommand;
    private ICommand? _sortCommand;

    public DigitalInputConfigVm(
        IResourceService resourceService,
        IDigitalInputService digitalInputService,
        IResourceNotificationService resourceNotificationService
    )
    {
        DisplayName = "Digital Input";
        IconKey = IconKeys.DigitalInput;
        SectionCategory = SectionCategory.Resources;
        Order = 4;
        _digitalInputService = digitalInputService;
        // DetailsVm gets this section's Cancel, Save and navigate commands, so its buttons run the
        // code in this class.
        DetailsVm = new DigitalInputDetailsVm(resourceNotificationService)
        {
            CancelCommand = CancelCommand,
            SaveCommand = SaveCommand,
            NavigateToDeviceCommand = NavigateToDeviceCommand
        };
        // Null entries are dropped before the list reaches DetailsVm.
        _disposables.Add(
            resourceService.DevicesStream.Subscribe(s =>
                DetailsVm.DeviceList = s.Where(k => k != null).ToList()
            )
        );
        _disposables.Add(
            resourceService.ResourceStream.Subscribe(s =>
            {
                _resourceModels = s.Where(v => v.ResourceType == ResourceType.DigitalInput).ToList();
                // The list is rebuilt only while the section is selected; otherwise the next
                // Handle call runs Load with the stored models.
                if (IsSelected)
                {
                    // Load replaces the items before its first await, so the loop below already
                    // sees the new items. It gives them back the selection that was captured by
                    // resource Id, without raising the handler.
                    Application.Current?.Dispatcher?.BeginInvoke(() =>
                    {
                        List<Guid>? selectedIds = DetailsVm?.SelectedItems?.Select(v => v.ResourceModel!.Id)
                            .ToList();
                        Load();
                        _suppressChange = true;
                        ItemsCollection.ToList().ForEach(v =>
                            v.IsSelected = selectedIds?.Contains(v.ResourceModel?.Id ?? Guid.Empty) ??
                                           false);
                        _suppressChange = false;
                    });
                }
            })
        );
        RegisterObject(DetailsVm, false);
        Init();
    }

    public override bool CanHandle(object context)
    {
        // Accepts only a ConfigTypeEnum.DigitalInput context.
        return context is ConfigTypeEnum configType && configType == ConfigTypeEnum.DigitalInput;
    }

    public override async Task Handle(object metaInfo)
    {
        if (IsSelected)
        {
            Load();
            // When metaInfo is a Guid that matches an item, all other items are cleared silently.
            // Only the final assignment raises the handler, so DetailsVm loads just that item.
            if (metaInfo is Guid id)
            {
                DigitalInputItemVm itemVm = ItemsCollection.FirstOrDefault(item => item.ResourceModel!.Id == id);
                if (itemVm is not null)
                {
                    _suppressChange = true;
                    ItemsCollection.ToList().ForEach(vm => vm.IsSelected = false);
                    _suppressChange = false;
                    itemVm.IsSelected = true;
                }
            }
        }

        // The navigation audit entry is written whether or not the section is selected.
        await _auditLogger.Log("ConfigDigitalInput", "Navigation", "Click",
            string.Format("Clicked to: {0}", "DigitalInput")
        );
    }

    /// <summary>
    /// Each rebuilt item gets SingleSelectCommand and this class's change handler, and the items
    /// are ordered by Name. The old items are disposed and replaced in place, so the bound
    /// ObservableCollection instance stays the same.
    /// </summary>
    private async void Load()
    {
        try
        {
            if (_resourceModels.Count != 0)
            {
                List<DigitalInputItemVm> collection = _resourceModels.Select(v =>
                {
                    DigitalInputItemVm vm = new()
                    {
                        SingleSelectCommand = SingleSelectCommand
                    };
                    vm.Load(v);
                    vm.PropertyChanged += ItemVm_PropertyChanged;
                    return vm;
                }).OrderBy(v => v.Name).ToList();

                RegisterCollection(ItemsCollection, true);
                ItemsCollection.ForEach(v => v.Dispose());
                ItemsCollection.Clear();
                if (collection.Any())
                {
                    ItemsCollection.AddRange(collection);
                    // With nothing shown in the details, the first item is selected with events
                    // on, so the handler loads it into DetailsVm.
                    if (!DetailsVm.SelectedItems.Any())
                    {
                        collection.First().IsSelected = true;
                    }
                }

                RegisterCollection(ItemsCollection, false);

                // The visitor works on a snapshot of the items with IsValid as its filter; sorting
                // and filtering are applied before the view is published.
                _collectionViewVisitor = new CollectionViewVisitor<DigitalInputItemVm>(ItemsCollection.ToList(),
                    IsValid);
                _collectionViewVisitor.ApplySorting("Name");
                await _collectionViewVisitor.MarkAndApply();

                ItemsCollectionView = _collectionViewVisitor.CollectionView;
            }
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    private bool IsValid(DigitalInputItemVm vm)
    {
        // An empty filter passes every item; otherwise the match is a case-insensitive substring
        // of Name, so "door" matches "Front Door".
        return string.IsNullOrEmpty(FilterText)
               || vm.Name.Contains(FilterText, StringComparison.OrdinalIgnoreCase);
    }

    public ICommand ClearFilterTextCommand =>
        _clearFilterTextCommand ??= new DelegateCommand(ExecuteClearFilterTextCommand);

    private void ExecuteClearFilterTextCommand()
    {
        FilterText = string.Empty;
    }

    public DelegateCommand<DigitalInputItemVm> SingleSelectCommand => _singleSelectCommand ??=
        new DelegateCommand<DigitalInputItemVm>(ExecuteSingleSelectCommand);

    /// <summary>
    /// All items are cleared silently and then only the given item is set with events on, so
    /// exactly that item reaches DetailsVm.
    /// </summary>
    private void ExecuteSingleSelectCommand(DigitalInputItemVm itemVm)
    {
        _suppressChange = true;
        _itemsCollection.ToList().ForEach(v => v.IsSelected = false);
        _suppressChange = false;
        itemVm.IsSelected = true;
    }

    public string FilterText
    {
        get => _filterText;
        set => SetProperty(ref _filterText, value, OnFilterTextChanged);
    }

    private async void OnFilterTextChanged()
    {
        try
        {
            // Before the first non-empty Load there is no visitor, so a filter change only stores
            // the text.
            if (_collectionViewVisitor is not null)
            {
                await _collectionViewVisitor.MarkAndApply();
            }
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    private async void ItemVm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            // The handler sets the flag itself, so the IsSelected writes it makes below do not
            // re-enter it.
            if (_suppressChange || e.PropertyName != nameof(DigitalInputItemVm.IsSelected)) return;
            _suppressChange = true;
            // The selected items are captured before any dialog is awaited; this snapshot is what
            // DetailsVm later loads.
            DigitalInputItemVm[] items = _itemsCollection.Where(v => v.IsSelected && v.ResourceModel is not null)
                .ToArray();
            if (sender is DigitalInputItemVm itemVm && itemVm.ResourceModel is not null)
            {
                // The save prompt appears only when there are unsaved changes and a different
                // single item becomes selected while DetailsVm shows one item.
                if (IsDirty && sender is DigitalInputItemVm vm && vm.IsSelected &&
                    !DetailsVm.AreMultipleSelected && itemVm.ResourceModel!.Id != DetailsVm.Id)
                {
                    _tcs = new TaskCompletionSource<bool?>();
                    ShowDialog(SaveDialogVm);
                    // Waits until _tcs is given a result: true saves without the spinner, false
                    // resets, and null cancels the switch.
                    bool? result = await _tcs.Task;
                    _tcs = null;
                    HideDialog(SaveDialogVm);
                    if (result is not null)
                    {
                        if (result.Value)
                        {
                            await Save(true);
                        }
                        else
                        {
                            Reset(true);
                        }

                        if (items.Any())
                        {
                            DetailsVm.Load(items);
                            ResetChangeStatus();
                        }
                    }
                    else
                    {
                        // On cancel, the selection returns to what DetailsVm already shows, so the
                        // unsaved edits stay on screen.
                        ItemsCollection.ToList().ForEach(v => v.IsSelected = false);
                        DetailsVm.SelectedItems.ForEach(v => v.IsSelected = true);
                    }
                }
                else if (items.Any())
                {
                    DetailsVm.Load(items);
                    ResetChangeStatus();
                }
                else
                {
                    // No item remains selected, so the item that was just cleared is selected
                    // again; the list never ends up with nothing selected.
                    itemVm.IsSelected = true;
                }
            }

            _suppressChange = false;
        }
        catch (Exception exception)
        {
            // The flag is cleared on failure too; otherwise the handler would ignore every later
            // selection change.
            _suppressChange = false;
        }
    }


    public ICollectionView? ItemsCollectionView
    {
        get => _itemsCollectionView;
        set => SetProperty(ref _itemsCollectionView, value);
    }

    public override async Task Save(bool suppressSpinner)
    {
        // The spinner shows only when suppressSpinner is false, as in the dialog path, which
        // passes true.
        ShowGlobalSpinner = !suppressSpinner;
        if (DetailsVm is not null)
        {
            await AuditOnSave();
            if (DetailsVm.AreMultipleSelected)
            {
                // All patches are awaited before the spinner turns off and the method returns;
                // failures are swallowed per item.
                await Task.WhenAll(DetailsVm.SelectedItems.Select(async v =>
                {
                    try
                    {
                        // Items whose ResourceModel is null, or whose IsOffline is true, are
                        // skipped because null is not equal to false.
                        if (v.ResourceModel?.IsOffline == false)
                        {
                            // Each item keeps its own name, description and encoder order; only
                            // Visible is taken from DetailsVm for all of them.
                            await _digitalInputService.PatchResource(v.ResourceModel!.Id, new ResourcePayloadModel
                            {
                                EncoderOrder = v.ResourceModel.EncoderOrder, Description = v.ResourceModel.Description,
                                Name = v.ResourceModel.Name, Visible = DetailsVm.IsVisible
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        // ignored
                    }
                }));
            }
            else
            {
                if (!DetailsVm.IsOffline)
                {
                    // Only this single-item path resets the change status, and only when
                    // PatchResource returns true.
                    if (await _digitalInputService.PatchResource(DetailsVm.Id, DetailsVm.GetModel()))
                    {
                        ResetChangeStatus();
                    }
                }
            }
        }

        ShowGlobalSpinner = false;
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigDigitalInput", "Modification", "Update",
            string.Format("{0} modification attempted", "DigitalInput")
        );
    }

    public override void Reset(bool suppressSpinner)
    {
        DetailsVm?.Reload();
        ResetChangeStatus();
    }

    public bool ShowGlobalSpinner
    {
        get => _showGlobalSpinner;
        set => SetProperty(ref _showGlobalSpinner, value);
    }

    public ObservableCollection<DigitalInputItemVm> ItemsCollection
    {
        get => _itemsCollection;
        set => SetProperty(ref _itemsCollection, value);
    }

    public DigitalInputDetailsVm DetailsVm { get; }

    public bool SelectAll
    {
        get => _selectAll;
        set => SetProperty(ref _selectAll, value, OnSelectAll);
    }

    /// <summary>
    /// Works as a toggle whatever SelectAll holds: if every item is already selected, all are
    /// cleared; otherwise all are selected.
    /// </summary>
    private void OnSelectAll()
    {
        if (!ItemsCollection.Any()) return;
        _suppressChange = true;
        bool allSelected = ItemsCollection.ToList().TrueForAll(v => v.IsSelected);
        ItemsCollection.ToList().ForEach(v => v.IsSelected = !allSelected);
        _suppressChange = false;
        // Picks the first item, or the last one when the first is already in DetailsVm, as the
        // item that drives the details reload.
        DigitalInputItemVm item = ItemsCollection.FirstOrDefault();
        if (item is not null && DetailsVm.SelectedItems.Any(v => v.ResourceModel!.Id == item.ResourceModel!.Id))
        {
            item = ItemsCollection.LastOrDefault();
        }

        // The bulk change was suppressed, so the handler is called directly to load the new
        // selection. If everything was cleared, selecting the first item with events on loads just
        // that item.
        if (item is not null && item.IsSelected)
        {
            ItemVm_PropertyChanged(item, new PropertyChangedEventArgs(nameof(item.IsSelected)));
        }
        else
        {
            ItemsCollection.First().IsSelected = true;
        }
    }

    protected override void OnLogout()
    {
        ShowGlobalSpinner = false;
        // The details are unloaded and the registries cleared before the base logout runs.
        DetailsVm.Unload();
        ClearRegistries();
        ResetChangeStatus();
        base.OnLogout();
    }

    public override void Dispose()
    {
        // Item handlers are detached before the stream subscriptions end, so no callback reaches
        // this instance after it is disposed.
        ItemsCollection.ToList().ForEach(v => v.PropertyChanged -= ItemVm_PropertyChanged);
        RegisterCollection(ItemsCollection, true);
        RegisterObject(DetailsVm, true);
        _disposables.Dispose();
        DetailsVm.Dispose();
        base.Dispose();
    }

    public ICommand NavigateToDeviceCommand =>
        _navigateToDeviceCommand ??= new DelegateCommand(ExecuteNavigateToDeviceCommand);

    private void ExecuteNavigateToDeviceCommand()
    {
        // Opens the Cameras and Devices section on the device from DetailsVm, or on Guid.Empty
        // when there is none.
        var navigationParameters = new NavigationParameters
        {
            { "id", DetailsVm?.DeviceId ?? Guid.Empty },
            { "configType", ConfigTypeEnum.CameraAndDevices }
        };
        RunContext?.RequestNavigation(navigationParameters);
    }

    public ICommand SortCommand => _sortCommand ??= new DelegateCommand(ExecuteSortCommand);

    private void ExecuteSortCommand()
    {
        // Does nothing until Load has created the visitor.
        _collectionViewVisitor?.ApplySorting("Name");
    }
}
