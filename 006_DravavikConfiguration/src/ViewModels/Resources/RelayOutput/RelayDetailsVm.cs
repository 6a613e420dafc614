/*
 * Backs the details pane for one or more selected relay outputs, tracking edits and building save
 * payloads. When one item is loaded, it watches the parent device's events for connection state,
 * copies the resource's fields and fetches delay options and settings from the relay output
 * service. It then records the loaded values as the baseline for change detection. When several
 * items are loaded, only that baseline is recorded and the fields keep whatever they held. The two
 * Get methods turn the edited values into payloads, and Unload and Dispose detach the status
 * handlers attached during Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.Resources.RelayOutput;

internal class RelayDetailsVm : ChangeNotifier {
    private const string Active = "Active";
    private const string Inactive = "Inactive";
    private readonly IRelayOutputService _relayOutputService;
    private readonly IResourceNotificationService _resourceNotificationService;

    private bool _areMultipleSelected;
    private bool _itemLoaded;
    private bool _isOffline;
    private readonly CompositeDisposable _disposables = new();
    private ResourceModel? _resourceModel;
    private string? _name;
    private string? _remarks;
    private string? _encoderOrder;
    private bool _isVisible;
    private string? _numericId;
    private string? _status;
    private string? _selectedIdleState;
    /// <summary>
    /// IdleStates and Modes are filled by the constructor, but DelayList stays unset until
    /// LoadServerData runs.
    /// </summary>
    private List<string> _idleStates = null!;
    private Item _selectedMode = null!;
    private List<Item> _modes = null!;
    private List<int> _delayList = null!;
    private int _delay;
    private ICommand? _navigateCommand;
    private ICommand? _testActiveCommand;
    private ICommand? _testInactiveCommand;
    private bool _isNvrConnected;
    private string? _deviceIp;
    private Guid? _deviceId;
    private List<Device>? _deviceList;
    public bool AreMultipleSelected { get => _areMultipleSelected; set => SetProperty(ref _areMultipleSelected, value); }
    public bool ItemLoaded { get => _itemLoaded; set => SetProperty(ref _itemLoaded, value); }
    public bool IsOffline { get => _isOffline; set => SetProperty(ref _isOffline, value); }
    public List<RelayOutputItemVm> SelectedItems { get; private set; } = new();

    public RelayDetailsVm(IRelayOutputService relayOutputService, IResourceNotificationService resourceNotificationService) {
        this._relayOutputService = relayOutputService;
        this._resourceNotificationService = resourceNotificationService;

        // Starting as connected lets the first LoadServerData call fetch data before any device
        // event has arrived.
        IsNvrConnected = true;
        IdleStates = new List<string>() { "Open", "Closed" };
        // Name is the label shown to the user; Value is what settings are matched against and what
        // GetRelayOutputModel sends.
        Modes = new List<Item>() { new() { Name = "Latching", Value = "Bistable"}, new() { Name = "Momentary", Value = "Monostable" } };
    }

    public async Task Load(params RelayOutputItemVm[] relayOutputItemVms) {
        // Handlers on the previous selection are removed before the list is replaced, so they
        // never pile up across reloads.
        SelectedItems.ForEach(v => v.ResourceModel.OnStatusChange -= ResourceModel_OnStatusChange);
        SelectedItems = new List<RelayOutputItemVm>(relayOutputItemVms);
        SelectedItems.ForEach(v => v.ResourceModel.OnStatusChange += ResourceModel_OnStatusChange);

        ItemLoaded = SelectedItems.Count > 0;
        AreMultipleSelected = relayOutputItemVms.Length > 1;

        // Only a single selection reloads the fields; for several items the current values simply
        // become the new change baseline.
        if (relayOutputItemVms.Length == 1) {
            await Load(relayOutputItemVms[0].ResourceModel);
        } else {
            RegisterProps();
        }
    }

    /// <summary>
    /// Only EventState changes update Status, and all selected items share it, so the last item to
    /// raise an event decides what is shown.
    /// </summary>
    private void ResourceModel_OnStatusChange(object? sender, string e) {
        if (e == nameof(ResourceModel.EventState) && sender is ResourceModel rm) {
            Status = rm.IsOffline ? "Offline" : ResourceHelper.GetRelayOutputEventState(rm.EventState.ToString(), rm.IsOffline);
        }
    }

    public async Task Load(ResourceModel? resourceModel) {
        ShowProgressSpinner();
        // Dropping the earlier subscription keeps exactly one device-event listener alive per
        // load.
        _disposables.Clear();
        IsNvrConnected = true;
        var parentId = DeviceList?.FirstOrDefault(v => v.Id == resourceModel.DeviceId)?.ParentId;
        // If DeviceList is null or has no matching device, the subscription uses Guid.Empty as the
        // group id.
        var nvrEventsGroupId = parentId ?? Guid.Empty;
        // Take(1) means only the first Device-sourced event after this load updates
        // IsNvrConnected.
        _disposables.Add(_resourceNotificationService.SubscribeResourceEvents(nvrEventsGroupId)
            .Where(t => t.SourceType == SourceType.Device)
            .Take(1)
            .Subscribe(DeviceEventReceived));

        // Id reads _resourceModel, so it must be set here, before LoadServerData queries the
        // service.
        _resourceModel = resourceModel;
        IsOffline = resourceModel?.IsOffline ?? false;
        // A null or offline resource leaves the fields from the previous load untouched and
        // registers no baseline.
        if (_resourceModel != null && !IsOffline) {
            Name = resourceModel.Name;
            Remarks = resourceModel.Description;
            IsVisible = resourceModel.Visible;
            NumericId = resourceModel.ShortcutNumberString;
            Status = IsOffline ? "Offline" : ResourceHelper.GetRelayOutputEventState(resourceModel.EventState.ToString(), resourceModel.IsOffline);
            _encoderOrder = resourceModel.EncoderOrder;
            DeviceIp = DeviceList?.FirstOrDefault(v => v.Id == resourceModel?.DeviceId)?.EndPoint?.Host;
            DeviceId = resourceModel?.DeviceId;
            // Server data is awaited before RegisterProps so the baseline includes the fetched
            // idle state, mode and delay.
            await LoadServerData();

            RegisterProps();
        }

        HideProgressSpinner();
    }

    private void DeviceEventReceived(SystemEvent nvrEvent) {
        IsNvrConnected = nvrEvent.EventState == EventState.Connected;
    }

    public async Task Reload() {
        await Load(_resourceModel);
    }

    private async Task LoadServerData() {
        if (IsNvrConnected) {
            var typesTask = _relayOutputService.GetRelayOutputOptions(Id);
            var settingsTask = _relayOutputService.GetRelayOutputSettings(Id);
            // Both requests run concurrently, and the later awaits only read results that are
            // already complete.
            await Task.WhenAll(typesTask, settingsTask);
            var types = await typesTask;
            var settings = await settingsTask;
            // XmlConvert parses xsd:duration strings, and .Seconds keeps only the seconds
            // component: "PT5S" gives 5, but "PT1M30S" gives 30 and "PT1M" gives 0.
            var delTimes = types?.DelayTimes?.Select(v => XmlConvert.ToTimeSpan(v).Seconds).ToList();
            if (delTimes == null) {
                delTimes = [];
            }

            // A lone option gains a zero entry, so [5] becomes [0, 5] after sorting.
            if (delTimes.Count == 1) {
                delTimes.Insert(0, 0);
            }

            DelayList = delTimes.OrderBy(v => v).ToList();
            // A value not found in IdleStates or Modes sets the selection to null.
            SelectedIdleState = IdleStates.FirstOrDefault(v => v == settings?.IdleState);
            SelectedMode = Modes.FirstOrDefault(v => v.Value == settings?.Mode);

            // A missing or empty delay keeps the previous Delay, while an unparseable one becomes
            // 0.
            if (!string.IsNullOrEmpty(settings?.Delay)) {
                int delay;
                try {
                    delay = XmlConvert.ToTimeSpan(settings.Delay).Seconds;
                } catch (FormatException) {
                    delay = 0;
                }
                Delay = delay;
            }
        }
    }

    /// <summary>
    /// Each current value is copied into a local that its lambda captures, and the lambda compares
    /// that snapshot with the live property.
    /// </summary>
    private void RegisterProps() {
        var name = Name;
        RegisterProp(nameof(Name), () => Name != name);

        var remarks = Remarks;
        RegisterProp(nameof(Remarks), () => remarks != Remarks);

        var vis = IsVisible;
        // With several items selected, IsVisible always counts as changed.
        RegisterProp(nameof(IsVisible), () => AreMultipleSelected || vis != IsVisible);

        var selectedIdleState = SelectedIdleState;
        RegisterProp(nameof(SelectedIdleState), () => selectedIdleState != SelectedIdleState);

        var selectedMode = SelectedMode;
        // Items come from the single Modes list, so choosing the same entry again yields the same
        // reference and counts as unchanged.
        RegisterProp(nameof(SelectedMode), () => !ReferenceEquals(selectedMode, SelectedMode));

        var delay = Delay;
        RegisterProp(nameof(Delay), () => delay != Delay);
    }

    public ResourcePayloadModel GetResourceModel() {
        return new ResourcePayloadModel() {
            Description = Remarks,
            EncoderOrder = _encoderOrder,
            Name = Name,
            Visible = IsVisible,
        };
    }

    /// <summary>
    /// Delay in seconds becomes an xsd:duration, so 5 gives "PT5S".
    /// </summary>
    public RelayOutputSettingPayload GetRelayOutputModel() {
        return new RelayOutputSettingPayload() {
            delay = XmlConvert.ToString(new TimeSpan(0, 0, Delay)),
            idleState = SelectedIdleState,
            mode = SelectedMode?.Value,
        };
    }

    /// <summary>
    /// Returns Guid.Empty until a resource model has been loaded.
    /// </summary>
    public Guid Id => _resourceModel?.Id ?? Guid.Empty;

    public string Name { get => _name ?? string.Empty; set => SetProperty(ref _name, value); }

    public string Remarks { get => _remarks ?? string.Empty; set => SetProperty(ref _remarks, value); }

    public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }

    public string NumericId { get => _numericId ?? string.Empty; set => SetProperty(ref _numericId, value); }

    public string Status { get => _status ?? string.Empty; set => SetProperty(ref _status, value); }

    public string? SelectedIdleState { get => _selectedIdleState; set => SetProperty(ref _selectedIdleState, value); }

    public List<string> IdleStates { get => _idleStates; set => SetProperty(ref _idleStates, value); }

    public Item SelectedMode { get => _selectedMode; set => SetProperty(ref _selectedMode, value); }

    public List<Item> Modes { get => _modes; set => SetProperty(ref _modes, value); }

    public List<int> DelayList { get => _delayList; set => SetProperty(ref _delayList, value); }

    public int Delay { get => _delay; set => SetProperty(ref _delay, value); }

    public ICommand CancelCommand { get; set; } = null!;

    public ICommand SaveCommand { get; set; } = null!;

    public ICommand NavigateToDeviceCommand { get; set; } = null!;

    public ICommand TestStateCommand { get; set; } = null!;

    public ICommand NavigateCommand => _navigateCommand ??= new DelegateCommand(ExecuteNavigateCommand);

    protected void ExecuteNavigateCommand() {
    }

    public ICommand TestActiveCommand => _testActiveCommand ??= new DelegateCommand(ExecuteTestActiveCommand);

    /// <summary>
    /// Builds a state object and passes it to the externally assigned TestStateCommand; if that
    /// command is unset, nothing happens.
    /// </summary>
    private void ExecuteTestActiveCommand() {
        var state = new RelayOutputStateModel() { State = Active };
        TestStateCommand?.Execute(state);
    }

    public ICommand TestInactiveCommand => _testInactiveCommand ??= new DelegateCommand(ExecuteTestInactiveCommand);

    private void ExecuteTestInactiveCommand() {
        var state = new RelayOutputStateModel() { State = Inactive };
        TestStateCommand?.Execute(state);
    }

    /// <summary>
    /// Requires that Load has already set a resource model.
    /// </summary>
    public bool IsRelay => _resourceModel!.VaxOutput != null;

    public bool IsNvrConnected {
        get => _isNvrConnected;
        set => SetProperty(ref _isNvrConnected, value);
    }

    public string? DeviceIp { get => _deviceIp; set => SetProperty(ref _deviceIp, value); }

    public Guid? DeviceId { get => _deviceId; set => SetProperty(ref _deviceId, value); }

    public List<Device>? DeviceList { get => _deviceList; set => SetProperty(ref _deviceList, value); }

    /// <summary>
    /// After the base reset, the current values are registered as the new baseline.
    /// </summary>
    public override void ResetChangeStatus() {
        base.ResetChangeStatus();
        RegisterProps();
    }

    /// <summary>
    /// ClearRegistries runs first, and ResetChangeStatus then registers fresh baselines through the
    /// override above.
    /// </summary>
    public void Unload() {
        SelectedItems.ForEach(v => v.ResourceModel.OnStatusChange -= ResourceModel_OnStatusChange);
        SelectedItems.Clear();
        ClearRegistries();
        ResetChangeStatus();
    }

    /// <summary>
    /// Disposing the CompositeDisposable also ends the device-event subscription, and anything
    /// added to it afterwards is disposed at once.
    /// </summary>
    public override void Dispose() {
        _disposables.Dispose();
        SelectedItems.ForEach(v => v.ResourceModel.OnStatusChange -= ResourceModel_OnStatusChange);
        SelectedItems.Clear();
        DeviceList?.Clear();
        base.Dispose();
    }

}
