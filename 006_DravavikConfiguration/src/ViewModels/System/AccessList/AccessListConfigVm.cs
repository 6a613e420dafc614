/*
 * Presents the access-list (MAC/IP) settings page as a navigation section whose rows are
 * AccessControlItemVm instances, with a detail editor for the checked rows, an add dialog and a
 * delete confirmation. LoadModel rebuilds every row from the service, while access-list
 * notifications patch single rows in place. Row checks flow through the select commands, the
 * AllSelected property or a per-row PropertyChanged hook, and each path ends in LoadSelectedItems
 * so the detail editor always shows the current check set. All stream subscriptions are held in
 * one CompositeDisposable and released together on Dispose.
 */
using Prism.Commands;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Extensions;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AccessList;

public class AccessListConfigVm : NavigationBaseVm<AccessControlItemVm>
{
    private readonly IAccessControlService _accessControlService;
    private readonly DialogVm _dialogVm;
    /// <summary>
    /// Rows captured by ExecuteRemoveItemCommand and consumed later by ExecuteDialogYesCommand, so
    /// the remove command must run before the confirmation is accepted.
    /// </summary>
    private List<AccessControlItemVm> _itemsToDelete;
    public AccessListConfigDetailVm AccessListConfigDetailVm { get; set; }
    public AccessControlAddDialogVm AccessControlAddDialogVm { get; set; }
    private readonly ILicenseService _licenseService;
    /// <summary>
    /// Holds the notification and license/authorization subscriptions made during construction.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();

    public AccessListConfigVm(IAccessControlService accessControlService, 
        INotificationService notificationService,
        IConfigNotificationService configNotificationService,
        ILicenseService licenseService)
    {
        _accessControlService = accessControlService;
        _notificationService = notificationService;
        _licenseService = licenseService;

        DisplayName = "Access List";
        IconKey = ConfigIconKeys.AccessList;
        SectionCategory = SectionCategory.System;
        Order = 6;

        TrackErrors = true;

        // The CloseCommand lambda reads _dialogVm when it runs, not when it is built, so it sees
        // the dialog assigned just below even though that assignment comes later.
        AccessControlAddDialogVm = new AccessControlAddDialogVm(accessControlService)
        {
            CloseCommand = new DelegateCommand(() =>
            {
                HideDialog(_dialogVm);
            }),
        };

        // Configure the dialog view model
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 400,
            Height = 440,
            Content = AccessControlAddDialogVm,
            ShowHeader = true,
            Header = _localeService.GetLocaleString("add_mac_ip"),
            CancelCommand = new DelegateCommand(() =>
            {
                HideDialog(_dialogVm);
            }),
            ShowActionButtons = false
        };

        // Configure the confirmation dialog view model
        _confirmationDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            Header = "Delete",
            OkCommand = DialogYesCommand,
            CancelCommand = DialogNoCommand
        };

        AccessListConfigDetailVm = new AccessListConfigDetailVm(accessControlService, notificationService, configNotificationService);
        // Handing the detail editor this page's reload command lets it trigger a full LoadModel;
        // reading the property here also creates the lazily built command.
        AccessListConfigDetailVm.ReloadDataCommand = ReloadDataCommand;

        ValidateLicense();

        // Only events whose SourceType maps to CommonObjectType.AccessList reach
        // NotificationReceived; other access-list-modified events are dropped.
        _disposables.Add(_notificationService.Subscribe(EventType.AccessListModified, true)
                .Where(v => (CommonObjectType)v.SourceType == CommonObjectType.AccessList)
                .Subscribe(v =>
                {
                    NotificationReceived(v);
                }));
    }

    /// <summary>
    /// Dispatches on the event operation; any other operation value leaves the rows untouched.
    /// </summary>
    private void NotificationReceived(SystemEvent v)
    {
        if(v.Operation == EventOperation.New)
        {
            HandleAdded(v);
        }
        else if(v.Operation == EventOperation.Changed)
        {
            HandleChanged(v);
        }
        else if (v.Operation == EventOperation.Deleted)
        {
            HandleDeleted(v);
        }

        // The detail editor gets a fresh copy of the rows after every notification.
        AccessListConfigDetailVm.ExistingItemDetails = ItemsCollection.ToList();
    }

    /// <summary>
    /// Fetches the full model list and picks the one whose string Id matches the event's SourceId;
    /// if none is found, nothing is added. The new row appears at the end of the collection rather
    /// than in Identifier order.
    /// </summary>
    public async void HandleAdded(SystemEvent v)
    {
        try
        {
            var models = await _accessControlService.GetAccessModels();
            var updatedModel = models?.FirstOrDefault(k => k.Id == v.SourceId.ToString());
            
            if(updatedModel is not null)
            {
                var addedItem = new AccessControlItemVm
                {
                    SelectCommmand = SelectCommmand,
                    SelectRowCommmand = SelectRowCommmand
                };

                addedItem.Load(updatedModel);
                // New rows need the same hook as loaded rows so checking them keeps AllSelected in
                // step.
                HookSelectionChange(addedItem);

                await this.RunOnDispatcher(() =>
                {
                    ItemsCollection.Add(addedItem);
                });
            }
        }
        catch (Exception ex)
        {
        }
    }

    public async void HandleDeleted(SystemEvent v)
    {
        try
        {
            // Rows are matched on the raw SourceId here, while HandleAdded and HandleChanged
            // compare string forms of the Id.
            var delItem = ItemsCollection.FirstOrDefault(k => k.Id == v.SourceId);

            if (delItem is not null)
            {
                await this.RunOnDispatcher(() =>
                {
                    ItemsCollection.Remove(delItem);
                });

                // Clears the detail editor only when it is showing exactly the removed row; a
                // multi-selection is left as it is.
                if(AccessListConfigDetailVm.MultipleSelected is false && AccessListConfigDetailVm.Id == v.SourceId)
                {
                    LoadSelectedItems([]);
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Reloads an existing row from the latest model; a change event for a row not in the
    /// collection is ignored rather than added.
    /// </summary>
    public async void HandleChanged(SystemEvent v)
    {
        try
        {
            var models = await _accessControlService.GetAccessModels();
            var updatedModel = models?.FirstOrDefault(k => k.Id == v.SourceId.ToString());

            if (updatedModel is not null)
            {
                var item = ItemsCollection.FirstOrDefault(k => k.Id.ToString() == updatedModel.Id);
             
                if(item is not null)
                {
                    item.Load(updatedModel);

                    // Refreshes the detail editor only when it shows this single row, so unrelated
                    // edits in progress are not reset.
                    if (AccessListConfigDetailVm.MultipleSelected is false && AccessListConfigDetailVm.Id == item.Id)
                    {
                        LoadSelectedItems([item]);
                    }

                }

            }
        }
        catch(Exception ex)
        {
        }
    }

    /// <summary>
    /// The three subscriptions feed separate flags: LicenseStream only stores the expiry flag, so
    /// IsLicensed changes only on the next AuthUpdateStream event, using whatever expiry value was
    /// last stored.
    /// </summary>
    private void ValidateLicense()
    {
        _disposables.Add(_licenseService.LicenseStream
            .Where(v => v.HasValue)
            .Subscribe(v =>
            {
                // Empty license values are filtered out above, so Value is present here.
                _isLicenseExpired = v!.Value;
            }));

        _disposables.Add(GetAuthZStream()
            .Subscribe(_ =>
            {
                IsVisible = _authZService.AllowAccessList;
            }));
        
        _disposables.Add(_authZService.AuthUpdateStream
            .Subscribe(_ =>
            {
                IsLicensed = _authZService.LicAllowAccessList && _isLicenseExpired is false;
            }));
    }

    public override void Dispose()
    {
        // Subscriptions are released before base disposal so no notification handler runs against
        // a disposed page.
        _disposables?.Dispose();
        base.Dispose();
    }

    public override bool CanHandle(object context)
    {
        // Claims navigation only for ConfigTypeEnum.AccessList contexts.
        return context is ConfigTypeEnum type && type == ConfigTypeEnum.AccessList;
    }

    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigAccessList", "Navigation", "Click", "Clicked to: AccessList");

        // The click is always audited, but rows are reloaded only when this section is the
        // selected one; LoadModel is not awaited.
        if (IsSelected)
        {
            LoadModel(false);
        }
    }

    private bool _allSelected;

    /// <summary>
    /// Clears registrations and change flags, fetches all models, rebuilds the rows sorted by
    /// Identifier, restores the previous checks by Id, installs the filter, then reloads the detail
    /// editor and re-registers it for change tracking. If the service returns null or nothing, the
    /// rows are cleared and the detail editor is loaded with an empty selection.
    /// </summary>
    public async Task LoadModel(bool suppressSpinner)
    {
        ClearRegistries();

        ResetChangeStatus();

        ShowGlobalSpinner = !suppressSpinner;
        // Ids are captured before the collection is cleared, because the old row objects are
        // replaced; e.g. rows 3 and 7 checked before reload come back checked if their Ids still
        // exist.
        var lastSelectedItemIds = ItemsCollection.Where(t => t.IsSelected).Select(k=>k.Id).ToList();
        var models = await _accessControlService.GetAccessModels();
        // The spinner covers only the service call, not the rebuilding of rows.
        ShowGlobalSpinner = false;

        await this.RunOnDispatcher(() =>
        {
            ItemsCollection.Clear();
        });

        if (models?.Any() == true)
        {
            var itemVms = models.Select(v =>
            {
                var itemVm = new AccessControlItemVm { SelectCommmand = SelectCommmand, SelectRowCommmand = SelectRowCommmand };
                itemVm.Load(v);

                HookSelectionChange(itemVm);

                return itemVm;
            }).ToList();

            if (itemVms.Any())
            {
                await this.RunOnDispatcher(() =>
                {
                    ItemsCollection.AddRange(itemVms.OrderBy(t=>t.Identifier));
                });

                //preserve selected items
                foreach (var itemId in lastSelectedItemIds)
                {
                    var selectedItem = ItemsCollection.FirstOrDefault(k=>k.Id == itemId);
                    if(selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                    }
                }

                // With nothing previously checked, the current SelectedItem, or else the first
                // built row, is checked so the detail editor is not left empty.
                if (lastSelectedItemIds.Count() == 0)
                {
                    if (SelectedItem == null)
                    {
                        SelectedItem = itemVms.First();
                    }

                    SelectedItem.IsSelected = true;
                }
            }

            await this.RunOnDispatcher(() =>
            {
                // The filter is attached to the collection's default view, so every view bound to
                // ItemsCollection sees it.
                ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);

                ItemCollectionView.Filter = o =>
                {
                    if (o is AccessControlItemVm item)
                    {
                        if ((item.Identifier?.Contains(FilterText ?? string.Empty) ?? false) ||
                            (item.Details?.Contains(FilterText ?? string.Empty) ?? false) ||
                            (item.Description?.Contains(FilterText ?? string.Empty) ?? false) ||
                            (item.Remarks?.Contains(FilterText ?? string.Empty) ?? false))
                        {
                            return true;
                        }
                    }

                    return false;
                };
            });
        }

        LoadSelectedItems(ItemsCollection.Where(t => t.IsSelected).ToArray());
        AccessListConfigDetailVm.ExistingItemDetails = ItemsCollection.ToList();
        RegisterObject(AccessListConfigDetailVm, false);
    }

    /// <summary>
    /// Every selection path ends here; change flags are reset first so loading the editor is not
    /// counted as a user edit.
    /// </summary>
    private void LoadSelectedItems(AccessControlItemVm[] selectedItems)
    {
        ResetChangeStatus();
        AccessListConfigDetailVm.LoadModel(selectedItems);            
    }

    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();
        AccessListConfigDetailVm.ResetChangeStatus();
    }

    private ICommand _reloadDataCommand;

    public ICommand ReloadDataCommand => _reloadDataCommand ?? (_reloadDataCommand = new DelegateCommand(() => LoadModel(false)));

    protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
    {
        // A null argument means a bulk delete of all checked rows; otherwise only the given row is
        // deleted.
        _itemsToDelete = selected == null ? 
            ItemsCollection.Where(v => v.IsSelected).ToList(): 
            [selected as AccessControlItemVm];

        // With nothing to delete, no confirmation dialog is shown.
        if (_itemsToDelete.Count > 0)
        {
            _confirmationDialogVm.Header = "Delete";
            _confirmationDialogVm.Content = new AlertVm { Content = _localeService.GetLocaleString("_confirmDelete_"), OkContent = "Yes", CancelContent = "No" };

            ShowDialog(_confirmationDialogVm);
        }
    }

    protected override void ExecuteDialogNoCommand()
    {
        HideDialog(_confirmationDialogVm);
    }

    protected override async void ExecuteDialogYesCommand()
    {
        try
        {
            HideDialog(_confirmationDialogVm);

            ShowGlobalSpinner = true;
            // All deletions run in parallel and the method waits for every one; the rows are not
            // removed here.
            await Task.WhenAll(_itemsToDelete.Select(v => _accessControlService.DeleteAccessControlItem(v.Id)));

            // Picks the last row as the new selection and shows it alone in the detail editor, or
            // an empty editor when there are no rows.
            SelectedItem = ItemsCollection?.LastOrDefault();
            if (SelectedItem is not null)
            {
                SelectedItem.IsSelected = true;
            }
            LoadSelectedItems(SelectedItem is null ? [] : new AccessControlItemVm[] { SelectedItem });

            ShowGlobalSpinner = false;
            await AuditOnSave();
        }
        catch (Exception ex)
        {
            // On a failed deletion the spinner is cleared, and the audit entry is not written.
            ShowGlobalSpinner = false;
        }
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigAccessList", "Modification", "Update", "AccessList modified");
    }

    protected override void ExecuteAddItemCommand()
    {
        // The add dialog receives the current rows before loading, so it can compare the new entry
        // against them.
        AccessControlAddDialogVm.ExistingItemDetails = ItemsCollection.ToList();

        AccessControlAddDialogVm.LoadModel();

        ShowDialog(_dialogVm);
    }

    public bool AllSelected
    {
        get => _allSelected;
        set
        {
            // The backing field is set before the rows are updated, and each row's IsSelected
            // change then fires the hook below.
            SetProperty(ref _allSelected, value);

            if (ItemsCollection?.Any() ?? false)
            {
                foreach (var itemVm in ItemsCollection)
                    itemVm.IsSelected = value;

                LoadSelectedItems(ItemsCollection.Where(t => t.IsSelected).ToArray());
            }
        }
    }

    /// <summary>
    /// Keeps AllSelected in step when a row's check box changes it directly (not through the select commands).
    /// </summary>
    private void HookSelectionChange(AccessControlItemVm itemVm)
    {
        itemVm.PropertyChanged += (s, e) =>
        {
            // Flips the flag only when it disagrees with the rows; e.g. three rows all checked
            // with the flag true, unchecking one makes All() false, so the flag turns false.
            // Writing the field rather than the property avoids the setter, which would overwrite
            // every row.
            if (e.PropertyName == nameof(AccessControlItemVm.IsSelected) && _allSelected != ItemsCollection.All(v => v.IsSelected))
            {
                _allSelected = !_allSelected;
                RaisePropertyChanged(nameof(AllSelected));
            }
        };
    }

    private ICommand _selectCommand;

    public ICommand SelectCommmand => _selectCommand ?? (_selectCommand = new DelegateCommand<AccessControlItemVm>(ExecuteSelectCommand));

    /// <summary>
    /// Toggles one row's check, leaving the others, then recomputes AllSelected from all rows.
    /// </summary>
    private void ExecuteSelectCommand(AccessControlItemVm itemVm)
    {
        itemVm.IsSelected = !itemVm.IsSelected;
        LoadSelectedItems(ItemsCollection.Where(t => t.IsSelected).ToArray());

        _allSelected = ItemsCollection.All(v => v.IsSelected);
        RaisePropertyChanged(nameof(AllSelected));
    }

    private ICommand _selectRowCommand;

    public ICommand SelectRowCommmand => _selectRowCommand ?? (_selectRowCommand = new DelegateCommand<AccessControlItemVm>(ExecuteSelectRowCommmand));

    /// <summary>
    /// Makes the clicked row the only checked one; with an empty collection nothing changes and the
    /// detail editor is not reloaded.
    /// </summary>
    private void ExecuteSelectRowCommmand(AccessControlItemVm itemVm)
    {
        if (ItemsCollection?.Any() ?? false)
        {
            foreach (var vm in ItemsCollection)
            {
                if (vm == itemVm)
                {
                    itemVm.IsSelected = true;
                }
                else
                {
                    vm.IsSelected = false;
                }
            }

            LoadSelectedItems(ItemsCollection.Where(t => t.IsSelected).ToArray());

            // With a single row, selecting it makes AllSelected true; with more rows it becomes
            // false.
            _allSelected = ItemsCollection.All(v => v.IsSelected);
            RaisePropertyChanged(nameof(AllSelected));
        }
    }
}
