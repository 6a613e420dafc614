/*
 * Runs the settings section for external event listeners. It keeps a sorted, filterable list of
 * EventItemVm rows built from the listeners that the resource service pushes, and one
 * ExternalEventsConfigDetailVm edits whichever rows are checked. Handle subscribes to that stream,
 * loads the list and selects the first row. Later stream updates rebuild the list and keep the
 * selection by Id. Saving sends the detail's model to the external event service, as an add when
 * its Id is empty and as an update otherwise. Deleting asks for confirmation first, then removes
 * rows the service reports as deleted, plus any unsaved new rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Utilities;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Advanced.ExternalEvents;

public class ExternalEventsConfigVm : NavigationBaseVm<EventItemVm>
{
    private readonly IExternalEventService _externalEventService;
    private readonly IResourceService _resourceService;
    private readonly AlertVm _alertVm;
    private readonly DialogVm _errorDialogVm;
    /// <summary>
    /// Holds the latest listener list from ExternalEventsStream. Load builds rows only from this
    /// cache, so it stays empty until the stream has emitted.
    /// </summary>
    private List<ExternalEventListener>? _resourceModels;
    /// <summary>
    /// Holds the rows picked by ExecuteRemoveItemCommand until the user answers the confirmation
    /// dialog.
    /// </summary>
    private List<EventItemVm>? _itemsToDelete;
    private IDisposable? _disposable;
    private bool _suppressPropertyChange;
    private bool _subscribed;
    /// <summary>
    /// Set by Handle and cleared by Unload. Stream updates rebuild the list only while this is
    /// true.
    /// </summary>
    private bool _isLoaded;
    private readonly IDisposable? _subscription;

    public ExternalEventsConfigVm(IResourceService resourceService, IExternalEventService externalEventService, IResourceNotificationService resourceNotificationService, ILicenseService licenseService)
    {
        DisplayName = "External Events";
        IconKey = ConfigIconKeys.ExternalEvent;
        SectionCategory = SectionCategory.Advanced;
        Order = 2;

        _externalEventService = externalEventService;
        _resourceService = resourceService;
        // The detail view shares the section's Save and Cancel commands, so its buttons run this
        // class's Save and Reset logic.
        ExternalEventsConfigDetailVm = new ExternalEventsConfigDetailVm(resourceNotificationService)
        {
            SaveCommand = SaveCommand,
            CancelCommand = CancelCommand
        };


        TrackErrors = true;
        Init();
        RegisterProp();

        _subscription = licenseService.LicenseStream
            .Where(v => v.HasValue)
            .Subscribe(v => IsLicensed = !v!.Value);

        ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        // A row shows only if its Name contains FilterText. A null FilterText becomes the empty
        // string, which matches every non-null name. A row with a null Name is always hidden.
        ItemCollectionView.Filter = o =>
        {
            if (o is EventItemVm item)
            {
                return item.Name?.Contains(FilterText ?? string.Empty) ?? false;
            }

            return false;
        };

        _alertVm = new AlertVm();

        // Both buttons only hide the dialog. Its text is written into _alertVm by DoSave or by the
        // delete handler before the dialog is shown.
        _errorDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 400,
            Height = 200,
            Content = _alertVm,
            ShowHeader = true,
            Header = "Error",
            ShowCancelButton = false,
            CancelCommand = new DelegateCommand(() => HideDialog(_errorDialogVm)),
            OkCommand = new DelegateCommand(() => HideDialog(_errorDialogVm))
        };

        _confirmationDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 250,
            ShowHeader = true,
            Header = "Delete",
            ShowActionButtons = false,
            OkCommand = DialogYesCommand,
            CancelCommand = DialogNoCommand
        };
    }

    #region Commands

    private DelegateCommand<EventItemVm>? _selectItemCommand;
    private DelegateCommand<EventItemVm>? _multiSelectCommand;

    public DelegateCommand<EventItemVm> SelectItemCommand => _selectItemCommand ??=
        new DelegateCommand<EventItemVm>(ExecuteSelectItemCommand);

    public DelegateCommand<EventItemVm> MultiSelectCommand => _multiSelectCommand ??=
        new DelegateCommand<EventItemVm>(ExecuteMultiSelectCommand);

    private void ExecuteSelectItemCommand(EventItemVm? vm)
    {
        // A null row can come from an empty list. In that case the detail is cleared and nothing
        // stays selected.
        if (vm == null)
        {
            ExternalEventsConfigDetailVm.LoadModel(true, null);
            SelectedItem = null;
            return;
        }

        // Clears every check mark so that only the clicked row stays checked.
        // HandleSingleSelection may later move the mark back if the user cancels the save prompt.
        ItemsCollection.ToList().ForEach(v => v.IsSelected = false);
        vm.IsSelected = true;

        HandleSingleSelection(vm, true);
    }

    private void ExecuteMultiSelectCommand(EventItemVm vm)
    {
        // While the current selection is an unsaved new row, the click only toggles the check
        // mark. SelectedItem and the detail view stay as they are, so the new row keeps its
        // editor.
        if (SelectedItem?.Id == Guid.Empty)
        {
            vm.IsSelected = !vm.IsSelected;
            return;
        }

        vm.IsSelected = !vm.IsSelected;

        // The user cannot uncheck the last checked row; it is checked again and becomes
        // SelectedItem. Example: with only row A checked, clicking A leaves A checked and
        // selected.
        if (!ItemsCollection.Any(v => v.IsSelected))
        {
            vm.IsSelected = true;
            SelectedItem = vm;
        }
        else if (ItemsCollection.Count(v => v.IsSelected) == 1)
        {
            SelectedItem = ItemsCollection.First(v => v.IsSelected);
        }
        else
        {
            SelectedItem = null;
        }

        // The detail view gets every checked row, so one click can switch it between single and
        // multi-row editing.
        ExternalEventsConfigDetailVm.LoadModel(true, ItemsCollection.Where(v => v.IsSelected).ToArray());
    }

    #endregion

    #region Methods

    private async void HandleSingleSelection(EventItemVm? eventItemVm, bool clearHistory)
    {
        try
        {
            if (eventItemVm is not null)
            {
                // The user is prompted only when unsaved changes exist and a different row is
                // chosen. Clicking the already selected row goes straight to the else branch.
                if (IsDirty && SelectedItem != null && eventItemVm.Id != SelectedItem.Id)
                {
                    _tcs = new TaskCompletionSource<bool?>();
                    ShowDialog(SaveDialogVm);
                    // Waits until the dialog's buttons complete _tcs. True means save, false means
                    // discard, and null means cancel.
                    var result = await _tcs.Task;
                    _tcs = null;
                    HideDialog(SaveDialogVm);

                    if (result.HasValue)
                    {
                        if (result.Value)
                        {
                            await Save(true);
                        }
                        else
                        {
                            Reset(true);
                        }
                        // Runs the selection again after saving or discarding. IsDirty has now
                        // been cleared, so the second pass takes the plain branch.
                        ExecuteSelectItemCommand(eventItemVm);
                    }
                    else
                    {
                        // On cancel, the check mark returns to the row that was selected before,
                        // and the detail view stays unchanged.
                        eventItemVm.IsSelected = false;
                        SelectedItem.IsSelected = true;
                    }
                }
                else
                {
                    SelectedItem = eventItemVm;
                    SelectedItem.IsSelected = true;

                    ExternalEventsConfigDetailVm.LoadModel(clearHistory, SelectedItem);

                }
            }
            else
            {
                SelectedItem = null;
                ExternalEventsConfigDetailVm.LoadModel(clearHistory, SelectedItem);
            }
        }
        catch (Exception)
        {
        }
    }

    private void Activate()
    {
        // The guard keeps a second Handle call from adding another stream subscription. OnLogout
        // clears the flag so the next Handle subscribes again.
        if (_subscribed)
        {
            return;
        }

        _disposable = _resourceService.ExternalEventsStream
            .Subscribe(s =>
            {
                _resourceModels = s;

                if (IsSelected &&
                    _isLoaded)
                {
                    // The list is rebuilt on the UI thread, because the stream callback may run on
                    // a different thread.
                    Application.Current?.Dispatcher.InvokeAsync(() =>
                    {
                        // Remembers the checked row before Load replaces every row object. Its Id
                        // is then used to find the matching new row, or else the first row. The
                        // detail keeps its history because clearHistory is false.
                        var selectedEventItem = ItemsCollection.FirstOrDefault(t => t.IsSelected);
                        Load(false);

                        var selectedItem = ItemsCollection
                            .FirstOrDefault(t => t.Id == selectedEventItem?.Id) ??
                                           ItemsCollection.FirstOrDefault();
                        HandleSingleSelection(selectedItem, clearHistory: false);
                    });
                }
            });

        _subscribed = true;
    }

    public override void Dispose()
    {
        _disposable?.Dispose();
        _subscription?.Dispose();
        base.Dispose();
    }

    protected override void OnLogout()
    {
        ExternalEventsConfigDetailVm.Cleanup();
        // Ends the stream subscription but keeps the license subscription, which only Dispose
        // ends.
        _disposable?.Dispose();
        _subscribed = false;
        ShowGlobalSpinner = false;
        ResetChangeStatus();
    }

    public override async Task Handle(object metaInfo)
    {
        // Loads only when this section is the active one. The audit entry is written in either
        // case.
        if (IsSelected)
        {
            Activate();
            Load(false);
            ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault());

            // Set only after the first load and selection. Stream updates that arrive earlier
            // update the cache but do not rebuild the list.
            _isLoaded = true;
        }

        await _auditLogger.Log("ConfigExternalEvents", "Navigation", "Click", "Clicked to: ExternalEvents");
    }

    public override void Unload()
    {
        ShowGlobalSpinner = false;
        // Stops stream updates from rebuilding the list until Handle runs again.
        _isLoaded = false;
        base.Unload();
        ExternalEventsConfigDetailVm.Unload();
    }

    private void Load(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;
        // Every row is rebuilt from the cache, so check marks on the old row objects are lost. The
        // callers then select a row again.
        ItemsCollection.Clear();

        if (_resourceModels?.Any() == true)
        {
            var eventItemVms = _resourceModels
                .Select(v =>
                {
                    var vm = new EventItemVm
                    {
                        RemoveItemCommand = RemoveItemCommand,
                        SelectItemCommand = SelectItemCommand,
                        MultiSelectCommand = MultiSelectCommand
                    };
                    // Each new row gets the section's shared commands before its model is loaded,
                    // so clicks on it go to this class's handlers.
                    vm.Load(v);
                    return vm;
                })
                .OrderBy(v => v.Name).ToList();

            if (eventItemVms.Any())
            {
                ItemsCollection.AddRange(eventItemVms);
            }
        }

        ShowGlobalSpinner = false;
    }

    #endregion

    public ExternalEventsConfigDetailVm ExternalEventsConfigDetailVm { get; set; }

    private void RegisterProp()
    {
        RegisterObject(ExternalEventsConfigDetailVm);
    }

    #region Add Item Command

    protected override bool CanExecuteAddItemCommand()
    {
        // Blocks adding while an unsaved new row (empty Id) exists, or while any row or the detail
        // view has unsaved edits. This allows at most one pending new row.
        return !ItemsCollection.Any(v => v.Id == Guid.Empty || v.IsDirty) &&
               !ExternalEventsConfigDetailVm.IsDirty;
    }

    protected override void ExecuteAddItemCommand()
    {
        var eventItemVm = new EventItemVm();

        var externalEventListener = new ExternalEventListener
        {
            Name = GetUniqueName("Listener"),
        };

        eventItemVm.RemoveItemCommand = RemoveItemCommand;
        eventItemVm.SelectItemCommand = SelectItemCommand;
        eventItemVm.MultiSelectCommand = MultiSelectCommand;
        eventItemVm.Load(externalEventListener);
        ItemsCollection.Add(eventItemVm);
        // SelectedItem is set to the new row before selecting it. HandleSingleSelection then sees
        // the same Id and loads the detail without a save prompt.
        SelectedItem = eventItemVm;

        ExecuteSelectItemCommand(SelectedItem);
    }

    #endregion

    #region Save

    /// <summary>
    /// DoSave sets the _alertVm text when the server returns an error code or the call throws.
    /// </summary>
    public override async Task<bool> Save(bool suppressSpinner)
    {
        // Shows the error dialog only on failure. The dialog's text has already been set by
        // DoSave.
        if (await DoSave(suppressSpinner))
        {
            return true;
        }
        else
        {
            ShowDialog(_errorDialogVm);
            return false;
        }
    }

    private async Task<bool> DoSave(bool suppressSpinner)
    {
        try
        {
            ErrorModel? errorModel = null;
            ShowGlobalSpinner = !suppressSpinner;
            // An empty Id in the detail view marks a listener that has never been saved, so
            // GetModelAdd is sent to AddExternalEvent. Any other Id is sent through
            // UpdateExternalEvent.
            if (ExternalEventsConfigDetailVm.Id == Guid.Empty)
            {
                var addExternalEventListener = ExternalEventsConfigDetailVm.GetModelAdd();
                errorModel = await _externalEventService.AddExternalEvent(addExternalEventListener);
            }
            else
            {
                var updateExternalEventListener = ExternalEventsConfigDetailVm.GetModel();
                errorModel = await _externalEventService.UpdateExternalEvent(updateExternalEventListener);
            }

            ShowGlobalSpinner = false;

            // A null error model or a Code of 0 counts as success. Any other code puts the
            // server's message into the error dialog and leaves the change status unchanged.
            if (errorModel == null ||
                errorModel.Code == 0)
            {
               ResetChangeStatus();
               await AuditOnSave();
            }
            else
            {
                _alertVm.Content = errorModel.Message;
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            ShowGlobalSpinner = false;
            // Service exceptions end up in the error dialog through Save, instead of escaping to
            // the caller.
            _alertVm.Content = ex.Message;
            return false;
        }
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigExternalEvents", "Modification", "Update", "ExternalEvents changed");
    }

    #endregion

    public override void Reset(bool suppressSpinner)
    {
        base.Reset(suppressSpinner);

        if (IsSelected)
        {
            // Discarding an unsaved new row removes it completely and selects the first remaining
            // row, or none if the list is empty.
            if (SelectedItem != null &&
                SelectedItem.Id == Guid.Empty)
            {
                ItemsCollection.Remove(SelectedItem);
                SelectedItem = ItemsCollection.FirstOrDefault();
                ExecuteSelectItemCommand(SelectedItem);
            }
            else
            {
                // Reloads the detail from the checked rows without clearing its history, then
                // resets the detail itself.
                ExternalEventsConfigDetailVm.LoadModel(false, ItemsCollection.Where(v => v.IsSelected).ToArray());
            }

            ExternalEventsConfigDetailVm.Reset();
        }
    }

    #region Delete

    protected override void ExecuteRemoveItemCommand(INavigationalItem? selected)
    {
        // A null argument means the toolbar delete, which takes all checked rows. Otherwise only
        // the row whose delete button was clicked is taken.
        _itemsToDelete = selected == null ?
            ItemsCollection.Where(v => v.IsSelected).ToList() :
            new List<EventItemVm> { selected as EventItemVm };

        if (_itemsToDelete.Count > 0)
        {
            string deviceName = _itemsToDelete.First().Name!;
            // Only the first row's name goes into the message, even when several rows are being
            // deleted. The placeholder token is replaced by a space and that name.
            var msg = _localeService.GetLocaleString("deleteExtenalEventConfirmMsg").Replace("#ValnebexSpace#", " " + deviceName);
            _confirmationDialogVm.Content = new AlertVm { Content = msg, OkContent = "Yes", CancelContent = "No" };
            ShowDialog(_confirmationDialogVm);
        }
    }

    protected override async void ExecuteDialogYesCommand()
    {
        try
        {
            HideDialog(_confirmationDialogVm);
            ShowGlobalSpinner = true;

            // Sends the deletes for saved rows all at once. A row whose delete returns false maps
            // to null and is filtered out, so it stays in the list.
            var deleted = (await Task.WhenAll(
                _itemsToDelete
                    .Where(v => v.Id != Guid.Empty)
                        .ToList()
                            .Select(async v =>
                                await _externalEventService.DeleteExternalEvent(v.Id)
                                    ? v
                                    : null)))
                .Where(v => v != null)
                .ToList();

            deleted.ForEach(v =>
            {
                RegisterObject(v, true);
                ItemsCollection.Remove(v);
            });

            // Unsaved rows never existed on the server, so they are removed locally without a
            // service call.
            _itemsToDelete.Where(v => v.Id == Guid.Empty)
                .ToList().ForEach(v =>
                {
                    RegisterObject(v, true);
                    ItemsCollection.Remove(v);
                });

            _itemsToDelete.Clear();

            // Selects again from the rows that are still checked. One checked row gets single
            // selection, several go to the detail as a group, and none falls back to the first row
            // or to an empty detail.
            var selectedItems = ItemsCollection.Where(v => v.IsSelected).ToArray();

            if (selectedItems.Any())
            {
                if (selectedItems.Length == 1)
                {
                    ExecuteSelectItemCommand(selectedItems.First());
                }
                else
                {
                    ExternalEventsConfigDetailVm.LoadModel(true, selectedItems);
                }
            }
            else
            {
                ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault());
            }

            // Clears the change status only when no unsaved new row is left.
            if (!ItemsCollection.Where(v => v.Id == Guid.Empty).ToList().Any())
            {
                ResetChangeStatus();
            }

            ShowGlobalSpinner = false;

            // Writes the audit entry only when at least one delete succeeded on the server.
            if (deleted.Any())
            {
                await AuditOnSave();
            }
        }
        catch (Exception ex)
        {
            ShowGlobalSpinner = false;
            _alertVm.Content = ex.Message;
            ShowDialog(_errorDialogVm);
        }
    }

    #endregion

    private string GetUniqueName(string name)
    {
        int i = 1;

        // Finds the lowest free number. For example, with "Listener 1" and "Listener 3" present,
        // i=1 is taken and i=2 is free, so the result is "Listener 2".
        while (ItemsCollection.Any(v => v.Name == $"{name} {i}"))
            i++;

        return $"{name} {i}";
    }
}
