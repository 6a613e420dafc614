/*
 * Presents the gateway configuration page. InitializeData pairs each recorder list from the
 * resource service with the latest device list. Load then rebuilds the row view models, carrying
 * statuses across the rebuild through StoreStatus and UpdateStatus. Checking rows feeds DetailsVm
 * through ItemVm_PropertyChanged, and saves or removals go through the gateway service before
 * recorders are reloaded. Status events become text through GetStatus and are applied to the row
 * whose recorder or device id matches; unmatched events wait in the static SystemEvents list until
 * HandleStatus replays and clears them. The add, remote-setting and confirmation dialogs reuse
 * DialogVm instances whose content is swapped on each use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;

/// <summary>
/// Navigation page whose rows are GatewayItemVm instances held in the inherited ItemsCollection,
/// with DetailsVm showing the checked rows.
/// </summary>
internal class GatewayConfigVm : NavigationBaseVm<GatewayItemVm>
{
    #region Fields

    private readonly IDeviceDiscoveryService _deviceDiscoveryService;
    private readonly DialogVm _dialogVm;
    /// <summary>
    /// ExecuteAddItemCommand compares the command's int? argument with this value and with
    /// ManualDialogType; any other value, or null, opens no dialog.
    /// </summary>
    public static readonly int DiscoveryDialogType = 1;
    private readonly IGatewayService _gatewayService;
    private readonly ILicenseService _licenseService;
    public static readonly int ManualDialogType = 2;
    private readonly DialogVm _remoteDialogVm;
    private readonly RemoteSettingVm _remoteSettingVm;
    private readonly IResourceNotificationService _resourceNotificationService;
    private readonly IResourceService _resourceService;
    /// <summary>
    /// Static, so every instance of this class shares it. It holds status events whose source id
    /// matched no row when they arrived, until HandleStatus replays and clears them.
    /// </summary>
    public static List<SystemEvent> SystemEvents = new();
    private ICommand _addItemCommand;
    private ICommand _allSelectPartnerCommand;
    private readonly CompositeDisposable _compositeDisposable = new();

    private ICommand _dialogCancelCommand;
    private int _discoveredDeviceCount;
    private DiscoveredGatewayVm _discoveredDialogVm;
    private bool _isLoadingNvrs;
    private bool _isSelectAll;
    private ManualGatewayVm _manualDialogVm;
    private ICommand _remoteCancelCommand;
    private ICommand _remoteSettingCommand;
    private ICommand _selectRowCheckCommand;
    /// <summary>
    /// Maps recorder ids to Status and device ids to NucleusStatus while Load rebuilds the rows, so
    /// the new rows keep the old text. StoreStatus fills it and UpdateStatus empties it.
    /// </summary>
    private readonly Dictionary<Guid, string> _statusValues = new();
    /// <summary>
    /// Each assignment of a new Disposable disposes the previous one, so only the DevicesStream
    /// subscription made for the latest recorder list stays live.
    /// </summary>
    private readonly SerialDisposable _devicesSubscription = new();

    #endregion

    #region Constructors and Destructor

    public GatewayConfigVm(IResourceNotificationService resourceNotificationService,
        IDeviceDiscoveryService deviceDiscoveryService,
        IResourceService resourceService,
        INotificationService notificationService,
        IGatewayService gatewayService,
        ILicenseService licenseService)
    {
        _gatewayService = gatewayService;
        _deviceDiscoveryService = deviceDiscoveryService;
        _notificationService = notificationService;
        _resourceService = resourceService;
        _resourceNotificationService = resourceNotificationService;
        _licenseService = licenseService;

        DisplayName = "ValnebexNet Gateway";
        IconKey = ConfigIconKeys.ValnebexNetGateway;
        SectionCategory = SectionCategory.NetworkDevices;
        Order = 5;

        Init();

        // DetailsVm is built after Init and receives CancelCommand and SaveCommand as they stand
        // at this point.
        DetailsVm = new GatewayDetailVm
        {
            CancelCommand = CancelCommand,
            SaveCommand = SaveCommand
        };
        // The lazy RemoteSettingCommand getter observes DetailsVm.AreMultipleSelected, so
        // DetailsVm must already be assigned before this first access.
        DetailsVm.RemoteSettingCommand = RemoteSettingCommand;

        // Shared by the discovery and manual add dialogs. OpenDiscoveryDialog and OpenManualDialog
        // overwrite its content, size and header on every open.
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            CancelCommand = DialogCancelCommand,
            OkCaptionKey = "Save"
        };

        _remoteSettingVm = new RemoteSettingVm(_gatewayService);

        // Fixed 480 by 480 dialog hosting RemoteSettingVm. Both the dialog's cancel and the
        // content's cancel (set just below) route to RemoteCancelCommand, which only hides it.
        _remoteDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 480,
            Height = 480,
            ShowHeader = true,
            Header = "Change ValnebexNet Gateway Settings",
            Content = _remoteSettingVm,
            OkCaptionKey = "Save",
            ShowActionButtons = false,
            ShowCancelButton = false,
            CancelCommand = RemoteCancelCommand
        };

        _remoteSettingVm.CancelCommand = RemoteCancelCommand;

        // Called last, after all dialogs exist, to start the license and authorization
        // subscriptions kept in _compositeDisposable.
        ValidateLicense();
    }

    #endregion

    #region Properties

    public ICommand AddNewResourceCommand =>
        _addItemCommand ??= new DelegateCommand<int?>(ExecuteAddItemCommand);


    public ICommand AllSelectPartnerCommand =>
        _allSelectPartnerCommand ??= new DelegateCommand(ExecuteAllSelectPartnerCommand);

    public GatewayDetailVm DetailsVm { get; }

    public ICommand DialogCancelCommand =>
        _dialogCancelCommand ??= new DelegateCommand(ExecuteDialogCancelCommand);

    public int DiscoveredDeviceCount
    {
        get => _discoveredDeviceCount;
        set => SetProperty(ref _discoveredDeviceCount, value);
    }

    public bool IsAllSelected
    {
        get => _isSelectAll;
        set => SetProperty(ref _isSelectAll, value);
    }

    public ICommand RemoteCancelCommand =>
        _remoteCancelCommand ??= new DelegateCommand(ExecuteRemoteCancelCommand);

    /// <summary>
    /// Disabled while DetailsVm reports multiple selection. ObservesProperty re-evaluates
    /// CanExecute whenever that property changes.
    /// </summary>
    public ICommand RemoteSettingCommand => _remoteSettingCommand ??= new DelegateCommand(ExecuteRemoteSettingCommand,
        () => !DetailsVm.AreMultipleSelected)
        .ObservesProperty(() => DetailsVm.AreMultipleSelected);

    public ICommand SelectRowCheckCommand => _selectRowCheckCommand ??=
        new DelegateCommand<GatewayItemVm>(ExecuteSelectRowCheckCommand);

    /// <summary>
    /// Set to the row passed to ExecuteRemoveItemCommand. When it is null, ExecuteDialogYesCommand
    /// deletes every checked row instead.
    /// </summary>
    private GatewayItemVm _selectedItem { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Releases the license and authorization subscriptions and the current devices subscription
    /// after the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _compositeDisposable?.Dispose();
        _devicesSubscription.Dispose();
    }

    /// <summary>
    /// Maps an event to display text. In the error state, ErrorCode "12030" gives "Server Not
    /// Authorized", "5201" gives "Device mismatch", any other code gives "Communication Failed",
    /// and no code gives "Online". Busy gives "Syncing", offline gives "Offline" and none gives
    /// "Online". Any other state returns the empty string. Example: STATE_ERROR with ErrorCode
    /// "5201" returns "Device mismatch".
    /// </summary>
    public string GetStatus(SystemEvent @event)
    {
        var status = "";

        if (@event.EventState == EventState.STATE_ERROR)
        {
            var error = @event.GetKeyValue("ErrorCode");

            if (error != null)
            {
                status = "Online";
                if (error.Value == "12030")
                {
                    status = "Server Not Authorized";
                }
                else if (error.Value == "5201")
                {
                    status = "Device mismatch";
                }
                else
                {
                    status = "Communication Failed";
                }
            }
            else
            {
                status = "Online";
            }
        }
        else if (@event.EventState == EventState.STATE_BUSY)
        {
            status = "Syncing";
        }
        else if (@event.EventState == EventState.STATE_OFFLINE)
        {
            status = "Offline";
        }
        else if (@event.EventState == EventState.STATE_NONE)
        {
            status = "Online";
        }

        return status;
    }


    public override async Task Handle(object metaInfo)
    {
        // The discovered-device count is refreshed only while this page is selected, with the
        // spinner shown; the audit entry is written either way.
        if (IsSelected) UpdateDiscoveredDeviceCount(false);

        await _auditLogger.Log("ConfigValnebexNetGateway", "Navigation",
            "Click", $"Clicked to: {"ValnebexNetGateway"}");

    }


    public override void Reset(bool suppressSpinner)
    {
        // Reloads the details panel and clears change tracking without touching the row list.
        DetailsVm?.Reload();
        ResetChangeStatus();
    }

    /// <summary>
    /// Runs on the thread pool and returns at once. It replaces _discoveredDialogVm with a fresh
    /// instance, queries discovered gateways and stores their count.
    /// </summary>
    public void UpdateDiscoveredDeviceCount(bool suppressSpinner)
    {
        _ = Task.Run(async () =>
        {
            if (!suppressSpinner) ShowProgressSpinner();

            _discoveredDialogVm =
                new DiscoveredGatewayVm(_gatewayService, _deviceDiscoveryService, _resourceService,
                    _resourceNotificationService);
            var list = await _deviceDiscoveryService.GetDiscoveredGateways(CancellationToken.None)
                .ConfigureAwait(false);

            // A null result counts as 0. The continuation does not return to the caller's context,
            // so this setter runs on a pool thread.
            DiscoveredDeviceCount = list?.Count ?? 0;

            HideProgressSpinner();
        });
    }

    #endregion

    #region Methods

    protected void ExecuteAddItemCommand(int? dialogType)
    {
        // The two checks are independent, but because the constants differ, at most one dialog
        // opens.
        if (DiscoveryDialogType == dialogType) OpenDiscoveryDialog();

        if (ManualDialogType == dialogType) OpenManualDialog();
    }

    protected override async void ExecuteDialogYesCommand()
    {
        // The audit entry is written before any deletion is attempted.
        await AuditOnSave();

        // A row-level remove deletes just that gateway; otherwise every checked row is deleted,
        // one awaited call at a time.
        if (_selectedItem is not null)
        {
            await _gatewayService.DeleteGateway(_selectedItem.Id);
        }
        else
        {
            var selectedItems = ItemsCollection.Where(v => v.IsSelected).ToArray();

            foreach (var item in selectedItems) await _gatewayService.DeleteGateway(item.Id);
        }

        // After deletion, asks the resource service to reload recorders, then closes the
        // confirmation dialog.
        _resourceService.LoadNvrs();
        HideDialog(_confirmationDialogVm);
    }

    protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
    {
        _selectedItem = selected as GatewayItemVm;
        // The alert content is rebuilt on each remove with the localized prompt, and the target
        // row is remembered first so the Yes handler knows what to delete.
        _confirmationDialogVm.Content = new AlertVm
        {
            Content = _localeService.GetLocaleString("_confirmRemove_"),
            OkContent = "Yes",
            CancelContent = "No"
        };

        ShowDialog(_confirmationDialogVm);
    }

    protected override async void ExecuteSaveSettings()
    {
        try
        {
            // Saving applies only to a single selected gateway. A false result from UpdateGateway
            // leaves the change status set, so the edit stays pending.
            if (DetailsVm is not null && !DetailsVm.AreMultipleSelected)
            {
                var gatewayModel = DetailsVm.GetGatewayModel();
                var result = await _gatewayService.UpdateGateway(gatewayModel);

                if (result)
                {
                    _resourceService.LoadNvrs();
                    ResetChangeStatus();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    protected override void OnLogin()
    {
        base.OnLogin();
        // Stream subscriptions that fill the list start only after login, not in the constructor.
        InitializeData();
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigValnebexNetGateway", "Modification",
            "Update", $"{"ValnebexNetGateway"} modification attempted");
    }

    private void CleanupItemVms()
    {
        // Each old row is disposed and passed to RegisterObject with true before the caller clears
        // the collection.
        foreach (var item in ItemsCollection)
        {
            item.Dispose();
            RegisterObject(item, true);
        }
    }

    private void ExecuteAllSelectPartnerCommand()
    {
        // Copies the select-all flag onto every row. Each change raises IsSelected notifications
        // that ItemVm_PropertyChanged handles.
        ItemsCollection.ToList().ForEach(item => { item.IsSelected = IsAllSelected; });
    }

    private void ExecuteDialogCancelCommand()
    {
        // Dropping both dialog view models stops HandleGatewayStatus from forwarding events to
        // them. The discovered count is then refreshed.
        HideDialog(_dialogVm);
        _manualDialogVm = null;
        _discoveredDialogVm = null;
        UpdateDiscoveredDeviceCount(false);
    }

    private void ExecuteRemoteCancelCommand()
    {
        HideDialog(_remoteDialogVm);
    }

    private void ExecuteRemoteSettingCommand()
    {
        if (!DetailsVm.AreMultipleSelected)
        {
            // Uses the first checked row; if none is checked, nothing opens. RemoteSettingVm is
            // initialised with that row's id and the details user name before the dialog shows.
            var item = ItemsCollection.FirstOrDefault(item => item.IsSelected);

            if (item is not null)
            {
                _remoteSettingVm.Init(item.Id, DetailsVm.UserName);
                ShowDialog(_remoteDialogVm);
            }
        }
    }

    private void ExecuteSelectRowCheckCommand(GatewayItemVm gatewayItem)
    {
        // Behaves like a radio choice: every check and the select-all flag are cleared, then only
        // the given row is checked and made current.
        ItemsCollection.ToList().ForEach(item => { item.IsSelected = false; });
        IsAllSelected = false;
        gatewayItem.IsSelected = true;
        SelectedItem = gatewayItem;
    }

    private void HandelDeviceStatus(SystemEvent @event)
    {
        // Matches the event to a row by its device id and sets that row's NucleusStatus. When the
        // result is not null, the row's Status becomes "Online", and both are mirrored to
        // DetailsVm if the row is checked.
        var itemVm = ItemsCollection.FirstOrDefault(item =>
            item.Device?.Id == @event.SourceId);

        if (itemVm is not null)
        {
            itemVm.NucleusStatus = GetStatus(@event);
            if (itemVm.IsSelected) DetailsVm.NucleusStatus = itemVm.NucleusStatus;

            if (itemVm.NucleusStatus is not null)
            {
                itemVm.Status = "Online";
                if (itemVm.IsSelected) DetailsVm.Status = "Online";
            }
        }
        else
        {
            // An event with no matching row is kept for HandleStatus.
            SystemEvents.Add(@event);
        }
    }

    private void HandleGatewayStatus(SystemEvent @event)
    {
        // Matches by recorder id. The computed status is also forwarded to any open add dialog,
        // and when there is no match the dialogs are told to refresh without arguments.
        var itemVm = ItemsCollection.FirstOrDefault(item =>
            item.Nvr?.Id == @event.SourceId);

        if (itemVm is not null)
        {
            itemVm.Status = GetStatus(@event);
            if (itemVm.IsSelected) DetailsVm.Status = itemVm.Status;
            _manualDialogVm?.UpdateGatewayStatus(@event, itemVm.Status);
            _discoveredDialogVm?.UpdateGatewayStatus(@event, itemVm.Status);
        }
        else
        {
            SystemEvents.Add(@event);
            _manualDialogVm?.UpdateGatewayStatus();
            _discoveredDialogVm?.UpdateGatewayStatus();
        }
    }

    private void HandleStatus()
    {
        // Replays each held event against recorder ids and then device ids, so one event can
        // update both fields. The list is cleared only after all events are applied.
        foreach (var @event in SystemEvents)
        {
            var itemVm = ItemsCollection.FirstOrDefault(item =>
                item.Nvr?.Id == @event.SourceId);

            if (itemVm is not null)
            {
                itemVm.Status = GetStatus(@event);
                if (itemVm.IsSelected) DetailsVm.Status = itemVm.Status;
            }

            itemVm = ItemsCollection.FirstOrDefault(item =>
                item.Device?.Id == @event.SourceId);

            if (itemVm is not null)
            {
                itemVm.NucleusStatus = GetStatus(@event);
                if (itemVm.IsSelected)
                {
                    DetailsVm.NucleusStatus = itemVm.Status;

                    if (itemVm.NucleusStatus is not null) itemVm.Status = "Online";
                }
            }
        }

        SystemEvents.Clear();
    }

    private void InitializeData()
    {
        // Each NvrStream value replaces the DevicesStream subscription, and every devices value is
        // paired with the latest recorder list held in v.
        _resourceService.NvrStream.Subscribe(v =>
        {
            // The device list is filtered for nulls here and again below, then reduced to
            // gateway-subtype devices, while the recorder list v keeps only NVR-subtype entries.
            _devicesSubscription.Disposable = _resourceService.DevicesStream.Select(k => k.Where(j => j is not null)
                    .ToList())
                .Subscribe(d =>
                {
                    var devices = d?.Where(t => t is not null)
                        .Where(m => m.ServerSubType == ServerSubType.ValnebexNetGateway)
                        .ToList();
                    var nvrs = v.Where(g => g.ServerSubType == ServerSubType.NVR)
                        .ToList();

                    // Row changes are posted to the UI dispatcher; if Application.Current is null,
                    // this batch is not loaded.
                    Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                    {
                        // The selected id is captured before Load, because Load selects the first
                        // row. Example: if row X was selected and still exists after reload, X is
                        // reselected; otherwise the first row stays selected.
                        var selectedId = SelectedItem?.Id;
                        Load(nvrs, devices);
                        var reloadedItem = ItemsCollection.FirstOrDefault(i => selectedId is not null && i.Id == selectedId);
                        if (reloadedItem is not null) SelectedItem = reloadedItem;
                    }));
                });
        });
    }

    private void ItemVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Responds only to GatewayItemVm senders.
        if (sender is not GatewayItemVm selectedItem)
            return;

        if (e.PropertyName == nameof(GatewayItemVm.IsSelected))
        {
            // While any row is checked, DetailsVm is reloaded with all checked rows, bracketed by
            // RegisterObject true and false. When none is checked, DetailsVm is flagged as
            // multiple-selected.
            if (selectedItem.IsSelected || ItemsCollection.Any(v => v.IsSelected))
            {
                ResetChangeStatus();

                DetailsVm.ResetChangeStatus();
                RegisterObject(DetailsVm, true);
                DetailsVm.Load(ItemsCollection.Where(v => v.IsSelected).ToArray());
                RegisterObject(DetailsVm, false);
            }
            else
            {
                if (!ItemsCollection.Any(v => v.IsSelected)) DetailsVm.AreMultipleSelected = true;
            }

            // Selection changes can alter whether removal is allowed, so the command re-queries
            // CanExecute.
            RemoveItemCommand?.RaiseCanExecuteChanged();
        }
        else if (e.PropertyName == nameof(GatewayItemVm.Status))
        {
            // Status and NucleusStatus changes reach the details panel only from checked rows.
            if (selectedItem.IsSelected) DetailsVm.UpdateStatus(selectedItem.Status);
        }
        else if (e.PropertyName == nameof(GatewayItemVm.NucleusStatus))
        {
            if (selectedItem.IsSelected) DetailsVm.UpdateDeviceStatus(selectedItem.NucleusStatus);
        }
    }

    private void Load(List<Nvr> nvrs, List<Device> devices)
    {
        if (nvrs is not null && nvrs.Any())
        {
            var items = nvrs.Select(v =>
                {
                    var itemVm = new GatewayItemVm(_resourceNotificationService)
                    {
                        RemoveItemCommand = RemoveItemCommand
                    };

                    itemVm.Load(v, devices, SelectRowCheckCommand);
                    itemVm.PropertyChanged += ItemVm_PropertyChanged;
                    RegisterObject(itemVm, false);

                    return itemVm;
                }).OrderBy(v => v.IpAddress)
                .ToList();

            RegisterCollection(ItemsCollection, true);

            if (items.Any())
            {
                // StoreStatus must read the old rows before they are disposed and cleared.
                // UpdateStatus then reapplies the saved text to the new rows by id before the
                // first row is selected.
                StoreStatus();
                CleanupItemVms();
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items);
                UpdateStatus();
                SelectedItem = items.First();
                SelectedItem.IsSelected = true;
            }

            RegisterCollection(ItemsCollection, false);
        }
        else
        {
            // A null or empty recorder list empties the page and flags DetailsVm as
            // multiple-selected.
            CleanupItemVms();
            ItemsCollection.Clear();
            DetailsVm.AreMultipleSelected = true;
        }

        if (!_isLoadingNvrs && nvrs is null) _isLoadingNvrs = true;

        ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        // Keeps a row when its IP address, version or nucleus IP contains FilterText, compared
        // case-sensitively. With FilterText null or empty, any row with at least one of those
        // values set is kept. Non-row objects are hidden.
        ItemCollectionView.Filter = o =>
        {
            if (o is GatewayItemVm itemVm)
                return (itemVm.IpAddress?.Contains(FilterText ?? string.Empty) ?? false) ||
                       (itemVm.Version?.Contains(FilterText ?? string.Empty) ?? false) ||
                       (itemVm.NucleusIp?.Contains(FilterText ?? string.Empty) ?? false);

            return false;
        };
    }

    private void OpenDiscoveryDialog()
    {
        // A new DiscoveredGatewayVm is created on every open. It is shown at 900 by 715 without
        // header or action buttons, and its own cancel also closes the shared dialog.
        _discoveredDialogVm = new DiscoveredGatewayVm(_gatewayService, _deviceDiscoveryService, _resourceService,
            _resourceNotificationService);
        _dialogVm.Content = _discoveredDialogVm;
        _dialogVm.Width = 900;
        _dialogVm.Height = 715;
        _dialogVm.ShowHeader = false;
        _dialogVm.ShowActionButtons = false;
        _dialogVm.CancelCommand = DialogCancelCommand;
        _discoveredDialogVm.CancelCommand = DialogCancelCommand;
        ShowDialog(_dialogVm);
    }

    private void OpenManualDialog()
    {
        // A new ManualGatewayVm is created on every open. It is shown at 400 by 550 with a header,
        // and its CloseDialogCommand routes to the shared cancel handler.
        _manualDialogVm = new ManualGatewayVm(_gatewayService, _resourceService, _resourceNotificationService);
        _dialogVm.Content = _manualDialogVm;
        _dialogVm.Width = 400;
        _dialogVm.Height = 550;
        _dialogVm.ShowHeader = true;
        _dialogVm.Header = "Add Gateway Manually";
        _dialogVm.CancelCommand = DialogCancelCommand;
        _manualDialogVm.CloseDialogCommand = DialogCancelCommand;
        _dialogVm.ShowActionButtons = false;
        ShowDialog(_dialogVm);
    }

    private void StoreStatus()
    {
        // Recorder ids store Status and device ids store NucleusStatus; on a repeated id the first
        // row wins. A device entry is stored only when its row also has a recorder.
        _statusValues.Clear();

        foreach (var itemVm in ItemsCollection)
        {
            if (itemVm.Nvr is not null && !_statusValues.ContainsKey(itemVm.Nvr.Id))
                _statusValues.Add(itemVm.Nvr.Id, itemVm.Status);

            if (itemVm.Device is not null && itemVm.Nvr is not null && !_statusValues.ContainsKey(itemVm.Device.Id))
                _statusValues.Add(itemVm.Device.Id, itemVm.NucleusStatus);
        }
    }

    private void UpdateStatus()
    {
        // For each saved id, a recorder match restores Status, then a device match restores
        // NucleusStatus and, if that is not null, sets Status to "Online".
        foreach (var itemVm in _statusValues)
        {
            var item = ItemsCollection.FirstOrDefault(x =>
                x.Nvr?.Id == itemVm.Key);

            if (item is not null) item.Status = itemVm.Value;

            item = ItemsCollection.FirstOrDefault(x =>
                x.Device?.Id == itemVm.Key);

            if (item is not null)
            {
                item.NucleusStatus = itemVm.Value;
                if (item.NucleusStatus is not null) item.Status = "Online";
            }
        }

        _statusValues.Clear();
    }

    private void ValidateLicense()
    {
        // Only non-null license values update _isLicenseExpired.
        _compositeDisposable.Add(_licenseService.LicenseStream.Where(v => v.HasValue).Subscribe(v => { _isLicenseExpired = v.GetValueOrDefault(); }));

        base.GetAuthZStream();

        // IsLicensed is recomputed whenever AuthUpdateStream emits: it is true when the gateway
        // permission is granted and the last stored license value is false.
        _compositeDisposable.Add(_authZService.AuthUpdateStream.Subscribe(_ => { IsLicensed = _authZService.LicAllowValnebexNetGateway && !_isLicenseExpired; }));

    }

    #endregion
}
