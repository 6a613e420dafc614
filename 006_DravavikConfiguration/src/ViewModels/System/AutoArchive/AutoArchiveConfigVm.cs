/*
 * Manages the list of auto-archive jobs in a configuration section. Jobs are loaded from the
 * archive service into item view models sorted by name, and the checked items are passed to a
 * details view model that edits them. New jobs get a default daily schedule. Deletions and updates
 * to existing jobs go through a shared confirmation dialog, and the pending work is carried across
 * it in fields. Saving takes one of three paths: bulk enable, add or update. Export checks for
 * report data before handing off to a helper, and access depends on license and authorization
 * streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Archive;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Maintenance.Restore;
using Dravavik.Common.Extensions;
using ScheduleType = Dravavik.Configuration.Models.ScheduleType;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive;

internal class AutoArchiveConfigVm : NavigationBaseVm<AutoArchiveItemVm>
{
    #region Props
    /// <summary>
    /// Holds the license and authorization subscriptions created in ValidateLicense so that Dispose
    /// can end them together.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();
    private readonly IAutoArchiveService _autoArchiveService;
    private readonly AutoArchiveExportHelper _autoArchiveExportHelper;
    /// <summary>
    /// Set by ExecuteRemoveItemCommand and read by ExecuteDialogYesCommand, so it carries the
    /// pending deletion across the confirmation dialog.
    /// </summary>
    private List<AutoArchiveItemVm>? _itemsToDelete;
    private readonly ILicenseService _licenseService;
    private ICommand? _dialogModifyArchiveTaskCmd;

    private AutoArchiveConfigDetailsVm _autoArchiveConfigDetailsVm = null!;
    private DelegateCommand<string>? _exportCommand;
    #endregion Props

    public AutoArchiveConfigVm(IAutoArchiveService autoArchiveService, IResourceService resourceService, IEventService eventService, INvrService nvrService,IResourceNotificationService resourceNotificationService, INotificationService notificationService, IFileService fileService, ILicenseService licenseService)
    {
        _autoArchiveService = autoArchiveService;
        _licenseService = licenseService;
        DisplayName = "Auto Archive";
        IconKey = ConfigIconKeys.AutoArchive;
        SectionCategory = SectionCategory.System;
        Order = 7;

        // The details view model receives this class's Save and Cancel commands, so its buttons
        // run Save and Reset here.
        AutoArchiveConfigDetailsVm = new AutoArchiveConfigDetailsVm(resourceService, _autoArchiveService, eventService, nvrService, resourceNotificationService)
        {
            SaveCommand = SaveCommand,
            CancelCommand = CancelCommand
        };

        _autoArchiveExportHelper = new AutoArchiveExportHelper(_autoArchiveService, fileService, _localeService);

        TrackErrors = true;

        Init();
        ValidateLicense();

        // This one dialog instance is reused for delete confirmation, update confirmation and the
        // export error. Each use overwrites its header, commands and content before showing it.
        _confirmationDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            ShowActionButtons = false
        };
        RegisterProp();
    }

    #region Generic
    private void RegisterProp()
    {
        RegisterObject(AutoArchiveConfigDetailsVm, false);
    }

    public override void Dispose()
    {
        base.Dispose();
        // Cleanup runs on the details view model before it is disposed.
        AutoArchiveConfigDetailsVm.Cleanup();
        AutoArchiveConfigDetailsVm.Dispose();
        _confirmationDialogVm.Dispose();
        _disposables.Dispose();
    }

    protected override void OnLogout()
    {
        ShowGlobalSpinner = false;
        AutoArchiveConfigDetailsVm.Cleanup();

        // Registries and change flags are cleared so the next session starts with no pending
        // changes.
        ClearRegistries();
        ResetChangeStatus();
        base.OnLogout();
    }

    protected override void OnRunContextChanged()
    {
        base.OnRunContextChanged();
        // Keeps the details view model's run context in step with this one.
        AutoArchiveConfigDetailsVm.RunContext = RunContext;
    }

    /// <summary>
    /// Ensures that the Auto-archive lic. exists and is active, otherwise view is blocked
    /// </summary>
    private void ValidateLicense()
    {
        // Only non-null license values update the expiry flag. IsLicensed is recomputed only when
        // the authorization stream emits, so a license change alone is not reflected until the
        // next authorization update.
        _disposables.Add(_licenseService.LicenseStream.Where(v => v.HasValue).Subscribe(v => { _isLicenseExpired = v!.Value; }));
        GetAuthZStream();
        _disposables.Add(_authZService.AuthUpdateStream.Subscribe(l =>
        {
            // Access needs both the authorization to auto-archive and a license that has not
            // expired.
            IsLicensed = _authZService.LicAllowAutoArchive && !_isLicenseExpired;
        }));
    }
    #endregion Generic

    #region Navigation
    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigAutoArchive","Navigation","Click", $"Clicked to: {"AutoArchive"}");

        // Reloading happens only while this section is selected. MultipleSelected is cleared first
        // so the details start in single-item mode.
        if (IsSelected)
        {
            AutoArchiveConfigDetailsVm.MultipleSelected = false;
            Load(false);
        }
    }

    public override void Unload()
    {
        // Unregisters the collection and detaches each handler before disposing, so disposed items
        // no longer call back into this class.
        base.Unload();
        RegisterCollection(ItemsCollection, true);
        ResetChangeStatus();
        foreach (var item in ItemsCollection)
        {
            item.PropertyChanged -= ItemVm_PropertyChanged;
            item.Dispose();
        }
        ItemsCollection.Clear();
    }

    private async void Load(bool suppressSpinner)
    {
        // The selected Id is captured before Unload clears the collection, so the reload can
        // select the same job again.
        var lastSelected = SelectedItem?.Id;
        Unload();
        ShowGlobalSpinner = !suppressSpinner;

        var items = await _autoArchiveService.GetArchiveModels();
        if (items is not null && items.Any())
        {
            var vms = items
                .Select(v =>
                {
                    var itemVm = new AutoArchiveItemVm
                    {
                        RemoveItemCommand = RemoveItemCommand
                    };
                    itemVm.Load(v);
                    itemVm.IsSelected = ItemsCollection?.Any(i => i.Id == itemVm.Id && i.IsSelected) ?? false;

                    itemVm.PropertyChanged += ItemVm_PropertyChanged;

                    return itemVm;
                })
                .OrderBy(v => v.Name)
                .ToList();

            if (vms.Any())
            {
                ItemsCollection.AddRange(vms);
                // If the previously selected job is gone, for example after it was deleted,
                // FirstOrDefault returns null and the first item is selected instead.
                SelectedItem = lastSelected.HasValue ? vms.FirstOrDefault(t => t.Id == lastSelected) : vms.First();
                if (SelectedItem is null)
                {
                    SelectedItem = ItemsCollection.First();
                }
                // Marking the item selected goes through the handler attached above, which loads
                // it into the details view.
                SelectedItem.IsSelected = true;
            }
        }
        else
        {
            SelectedItem = null;
            // An empty list clears the details view when the server returns no jobs.
            LoadSelectedItems(new List<AutoArchiveItemVm>());
        }

        RegisterCollection(ItemsCollection);
        ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        // The filter is a case-sensitive substring match. A null FilterText shows every item, and
        // items with a null Name are always hidden.
        ItemCollectionView.Filter = o => o is AutoArchiveItemVm item && (item.Name?.Contains(FilterText ?? string.Empty) ?? false);

        ShowGlobalSpinner = false;
    }

    private void ItemVm_PropertyChanged(object? sender, global::System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Checking an item loads every checked item into the details view. Unchecking one while
        // two or more stay checked only switches to multiple mode. Unchecking that leaves one or
        // zero checked items changes nothing here.
        if (e.PropertyName == "IsSelected")
        {
            if ((sender as AutoArchiveItemVm)!.IsSelected)
            {
                ResetChangeStatus();
                LoadSelectedItems(ItemsCollection.Where(v => v.IsSelected).ToList());
            }
            else if (ItemsCollection.Count(v => v.IsSelected) > 1)
            {
                AutoArchiveConfigDetailsVm.MultipleSelected = true;
            }
        }
    }

    private void LoadSelectedItems(List<AutoArchiveItemVm> items)
    {
        AutoArchiveConfigDetailsVm.LoadModel(items);
    }
    #endregion Navigation

    #region Commands
    protected override void ExecuteAddItemCommand()
    {
        // A new job gets 30 for both pre-event and post-event and the first NVR's Id as its
        // server. ServerId is null when no NVR list is loaded.
        var archiveModel = new ArchiveModel
        {
            Name = GetUniqueName("Auto Archive"),
            Enabled = true,
            PostEvent = 30,
            PreEvent = 30,
            ArchiveTaskType = ArchiveTaskType.MediaAutoArchive,
            ExportTaskType = ExportTaskType.AllData,
            ServerId = AutoArchiveConfigDetailsVm.NvrList?.FirstOrDefault()?.Id
        };

        // ParentId stays null if the new model has no Id yet.
        archiveModel.Schedule = new Schedule
        {
            Type = ScheduleType.Weekly,
            ParentId = archiveModel.Id?.ToString(),
            Enabled = true,
            Name = archiveModel.Name + " - Schedule",
            Periods = new List<SchedulePeriod>
            {
                new ()
                {
                    // The Quartz-style cron fields are seconds, minutes, hours, day of month,
                    // month, day of week and year, so this runs at 12:00 every day. The ISO 8601
                    // duration PT0H1M is one minute.
                    Name = "Period_1",
                    Duration = "PT0H1M",
                    ScheduleCron = "0 00 12 ? * SUN,MON,TUE,WED,THU,FRI,SAT *"
                }
            }
        };
        // Clears all other checks so that the new item is the only one selected.
        foreach (var item in ItemsCollection)
        {
            item.IsSelected = false;
        }

        // Save treats an item whose Id is Guid.Empty as new and adds it instead of updating it.
        var newEmptyItem = new AutoArchiveItemVm();
        newEmptyItem.Load(archiveModel);
        newEmptyItem.RemoveItemCommand = RemoveItemCommand;
        newEmptyItem.IsSelected = true;
        ItemsCollection.Add(newEmptyItem);
        SelectedItem = newEmptyItem;
        LoadSelectedItems([SelectedItem]);

        // A CurrentPosition of -1 means the view has no current item, for example when the list
        // was empty. The view is fetched again so the refresh applies the filter to the new item.
        if (ItemCollectionView?.CurrentPosition == -1)
        {
            ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        }
        ItemCollectionView?.Refresh();
    }

    protected override void ExecuteRemoveItemCommand(INavigationalItem? selected)
    {
        // A null argument deletes every checked item. Otherwise only the given item is deleted.
        _itemsToDelete = selected is null
            ? ItemsCollection.Where(v => v.IsSelected).ToList()
            : [(selected as AutoArchiveItemVm)!];

        if (_itemsToDelete!.Count <= 0)
        {
            return;
        }
        _confirmationDialogVm.Header = "Warning";
        _confirmationDialogVm.OkCommand = DialogYesCommand;
        _confirmationDialogVm.CancelCommand = DialogNoCommand;
        _confirmationDialogVm.Content = new AlertVm { Content = _localeService.GetLocaleString("_confirmDelete_")!, OkContent = "Yes", CancelContent = "No" };
        ShowDialog(_confirmationDialogVm);
    }
    protected override void ExecuteDialogNoCommand()
    {
        HideDialog(_confirmationDialogVm);
    }

    protected override async void ExecuteDialogYesCommand()
    {
        HideDialog(_confirmationDialogVm);
        ShowGlobalSpinner = true;

        // Only saved items, those with a non-empty Id, are sent to the service, and the deletes
        // run concurrently. An item whose delete returns false stays in the list.
        var deletions = (await Task.WhenAll(_itemsToDelete!.Where(v => v.Id != Guid.Empty).ToList().Select(async v =>
        {
            return await _autoArchiveService.Delete(v.Id) ? v : null;
        }))).Where(v => v is not null).ToList();

        ShowGlobalSpinner = false;
        deletions.ForEach(v =>
        {
            v!.PropertyChanged -= ItemVm_PropertyChanged;
            ItemsCollection.Remove(v);
        });
        // Unsaved items are removed locally without any service call.
        _itemsToDelete.Where(v => v.Id == Guid.Empty).ToList().ForEach(v =>
        {
            v.PropertyChanged -= ItemVm_PropertyChanged;
            ItemsCollection.Remove(v);
        });
        _itemsToDelete.Clear();

        // The change status is reset only when no unsaved items remain.
        if (!ItemsCollection.Where(v => v.Id == Guid.Empty).ToList().Any())
        {
            ResetChangeStatus();
        }
    }

    protected override void OnSelectedItemChanged()
    {
        // With zero checked items nothing is loaded.
        var selectedItemsCount = ItemsCollection.Count(v => v.IsSelected);
        if (selectedItemsCount == 1)
        {
            // An existing SelectedItem is kept. Only a null one is replaced by the checked item.
            SelectedItem ??= ItemsCollection.FirstOrDefault(v => v.IsSelected);
            LoadSelectedItems([SelectedItem]);
        }
        else if (selectedItemsCount > 1)
        {
            LoadSelectedItems(ItemsCollection.Where(v => v.IsSelected).ToList());
        }
    }

    public override async Task Save(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;

        var res = false;
        if (AutoArchiveConfigDetailsVm.MultipleSelected)
        {
            var ids = ItemsCollection.Where(v => v.IsSelected).Select(t => t.Id).ToList();
            // The bulk path sends only the checked Ids and the IsEnabled flag, so a save with
            // several items selected applies only the enabled state.
            res = await _autoArchiveService.AddArchiveBultUpdate(ids, AutoArchiveConfigDetailsVm.IsEnabled);

            if (res)
            {
                await AuditOnSave(false);
            }
        }
        else if (SelectedItem!.Id == Guid.Empty)
        {
            // On success the returned Id is copied into both the item and its model, so later
            // saves of this item take the update path.
            var modelAdd = AutoArchiveConfigDetailsVm.GetModelAdd();
            var response = await _autoArchiveService.AddArchiveModels(modelAdd);
            res = response is not null;
            if (res)
            {
                SelectedItem.ArchiveModel.Id = response!.Id;
                SelectedItem.Id = response.Id;
                await AuditOnSave(true);
            }
        }
        else
        {
            // An existing job is not saved here. The dialog's OK button runs
            // ExecuteModifyArchiveTaskCmd, and the early return skips the reload.
            _confirmationDialogVm.Header = "Warning";
            _confirmationDialogVm.OkCommand = DialogModifyArchiveTaskCmd;
            _confirmationDialogVm.CancelCommand = DialogNoCommand;
            _confirmationDialogVm.Content = new AlertVm { Content = "You are updating an existing archive job. Please note that changes will only apply from the next time the job is scheduled to run and will not change those already executed.", OkContent = "Yes", CancelContent = "No" };
            ShowDialog(_confirmationDialogVm);
            ShowGlobalSpinner = false;
            return;
        }

        ShowGlobalSpinner = false;
        if (res && IsSelected)
        {
            // Reloading takes the server state, and Load selects the same job again by its Id.
            Load(suppressSpinner);
        }
    }

    private async Task AuditOnSave(bool isAdded)
    {
        if (isAdded)
        {
            await _auditLogger.Log("ConfigAutoArchive","Modification","Add", $"{"New AutoArchive"} : '{AutoArchiveConfigDetailsVm.Name}' added");
        }
        else
        {
            await _auditLogger.Log("ConfigAutoArchive","Modification","Update", $"{"AutoArchive(s)"} modified");
        }
    }

    public ICommand DialogModifyArchiveTaskCmd => _dialogModifyArchiveTaskCmd ??= new DelegateCommand(ExecuteModifyArchiveTaskCmd);


    private async void ExecuteModifyArchiveTaskCmd()
    {
        ShowGlobalSpinner = true;
        HideDialog(_confirmationDialogVm);
        var updateModel = AutoArchiveConfigDetailsVm.GetModel();
        // If the model's Id is null, Guid.Empty is sent.
        var response = await _autoArchiveService.UpdateArchiveModels(updateModel, SelectedItem!.ArchiveModel.Id.GetValueOrDefault());
        
        // res is true when the response or its Result is null.
        var res = response?.Result is null;
        ShowGlobalSpinner = false;
        if (res && IsSelected)
        {
            // ShowGlobalSpinner was just set to false, so Load is called with false and shows the
            // spinner.
            Load(ShowGlobalSpinner);
        }
    }

    public override void Reset(bool suppressSpinner)
    {
        base.Reset(suppressSpinner);

        if (IsSelected)
        {
            Load(suppressSpinner);
        }
    }

    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();
        AutoArchiveConfigDetailsVm.ResetChangeStatus();
    }
    #endregion Commands

    #region Helpers
    /// <summary>
    /// Appends the smallest counter from 1 that is not already in use, with no separator. For
    /// example, if "Auto Archive1" exists the result is "Auto Archive2".
    /// </summary>
    private string GetUniqueName(string? name)
    {
        var iteration = 1;
        while (ItemsCollection.Any(v => v.Name == $"{name}{iteration}"))
        {
            iteration++;
        }

        return $"{name}{iteration}";
    }
    #endregion Helpers

    public AutoArchiveConfigDetailsVm AutoArchiveConfigDetailsVm
    {
        get => _autoArchiveConfigDetailsVm;
        set => SetProperty(ref _autoArchiveConfigDetailsVm, value);
    }

    public DelegateCommand<string> ExportCommand => _exportCommand ??= new DelegateCommand<string>(ExecuteExportCommand);

    /// <summary>
    /// The report data is fetched only to check that it is non-empty, and the helper then runs the
    /// export itself. Types other than "Html" and "Excel" do nothing. Only cancellation exceptions
    /// are caught, and the finally block always clears the spinner.
    /// </summary>
    private async void ExecuteExportCommand(string type)
    {
        try
        {
            ShowGlobalSpinner = true;
            var allData = await _autoArchiveService.GetArchiveReportData();
            var hasData = allData is not null && allData.Any();

            if (hasData)
            {
                switch (type)
                {
                    case "Html":
                        await _autoArchiveExportHelper.ExportHtmlAsync();
                        break;
                    case "Excel":
                        await _autoArchiveExportHelper.ExportExcelAsync();
                        break;

                }
            }
            else
            {
                _confirmationDialogVm.Header = "Error on Auto Archive";
                // Both buttons of the error dialog only hide it, and the cancel button is not
                // shown.
                _confirmationDialogVm.OkCommand = new DelegateCommand(() => { HideDialog(_confirmationDialogVm); });
                _confirmationDialogVm.CancelCommand = new DelegateCommand(() => { HideDialog(_confirmationDialogVm); });
                _confirmationDialogVm.Content = new AlertVm { Content = "Archiving job records not found for export report", IsCancelVisible = false };
                ShowDialog(_confirmationDialogVm);
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {

        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }
}
