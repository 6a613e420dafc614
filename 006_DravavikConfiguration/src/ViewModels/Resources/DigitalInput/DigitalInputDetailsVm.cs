/*
 * Holds the details pane's editable fields and tracks which differ from their values at load time.
 * Loading one input copies its resource model into the fields, looks its device up in DeviceList
 * for the IP and parent id, and subscribes to the first device event of that parent to set
 * IsNvrConnected. Loading several skips all of that and registers whatever the fields already hold
 * as the baseline. RegisterProps stores closures over the loaded values with RegisterProp;
 * ResetChangeStatus, Unload and Reload all lead back to it. GetModel builds the save payload from
 * the fields, so DeviceList must be set before Load for the IP and parent to resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.Resources.DigitalInput;

/// <summary>
/// The details pane of the digital input page: name, remarks and visibility of the selected input
/// (with several selected, only visibility is edited), tracked against the loaded values.
/// </summary>
internal class DigitalInputDetailsVm : ChangeNotifier
{
    private readonly IResourceNotificationService _resourceNotificationService;
    private readonly CompositeDisposable _disposables = new();
    /// <summary>
    /// The model of the last single-input load; Id reads it and Reload loads it again.
    /// </summary>
    private ResourceModel _resourceModel;
    private bool _areMultipleSelected;
    private bool _itemLoaded;
    private bool _isOffline;
    /// <summary>
    /// Starts true, and each single-input load sets it back to true until a device event arrives.
    /// </summary>
    private bool _isNvrConnected = true;
    private string _name;
    private string _remarks;
    /// <summary>
    /// Has no property: it is only copied from the loaded model into the payload GetModel builds.
    /// </summary>
    private string _encoderOrder;
    private bool _isVisible;
    private string _numericId;
    private string _deviceIp;
    private Guid? _deviceId;
    private List<Device> _deviceList;

    public DigitalInputDetailsVm(IResourceNotificationService resourceNotificationService)
    {
        _resourceNotificationService = resourceNotificationService;
    }

    public List<DigitalInputItemVm> SelectedItems { get; private set; } = new();

    public bool AreMultipleSelected { get => _areMultipleSelected; set => SetProperty(ref _areMultipleSelected, value); }

    public bool ItemLoaded { get => _itemLoaded; set => SetProperty(ref _itemLoaded, value); }

    public bool IsOffline { get => _isOffline; set => SetProperty(ref _isOffline, value); }

    public bool IsNvrConnected { get => _isNvrConnected; set => SetProperty(ref _isNvrConnected, value); }

    public Guid Id => _resourceModel?.Id ?? Guid.Empty;

    public string Name { get => _name ?? string.Empty; set => SetProperty(ref _name, value); }

    public string Remarks { get => _remarks ?? string.Empty; set => SetProperty(ref _remarks, value); }

    public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }

    public string NumericId { get => _numericId ?? string.Empty; set => SetProperty(ref _numericId, value); }

    public string DeviceIp { get => _deviceIp; set => SetProperty(ref _deviceIp, value); }

    public Guid? DeviceId { get => _deviceId; set => SetProperty(ref _deviceId, value); }

    public List<Device> DeviceList { get => _deviceList; set => SetProperty(ref _deviceList, value); }

    public ICommand CancelCommand { get; set; }

    public ICommand SaveCommand { get; set; }

    public ICommand NavigateToDeviceCommand { get; set; }

    /// <summary>
    /// One input shows its own values; several show the current fields as the baseline, and saving
    /// applies their visibility to each.
    /// </summary>
    public void Load(params DigitalInputItemVm[] itemVms)
    {
        // Copied into a new list, so later changes to the caller's array don't reach
        // SelectedItems.
        SelectedItems = new List<DigitalInputItemVm>(itemVms);
        // An empty call leaves ItemLoaded false but still takes the else branch and registers the
        // leftover fields.
        ItemLoaded = SelectedItems.Count > 0;
        AreMultipleSelected = itemVms.Length > 1;
        // Example: two inputs make AreMultipleSelected true and skip the model load, so Name and
        // Remarks keep the previous input's values as their baseline.
        if (itemVms.Length == 1)
        {
            Load(itemVms[0].ResourceModel);
        }
        else
        {
            RegisterProps();
        }
    }

    private void Load(ResourceModel resourceModel)
    {
        // The recorder of the input's device tells whether the input can be reached.
        _disposables.Clear();
        // The Clear above drops the previous input's subscription, so its late event can't
        // overwrite this flag.
        IsNvrConnected = true;
        // Null with no DeviceList, no matching device or a null model; the subscription then
        // listens on Guid.Empty.
        var parentId = DeviceList?.FirstOrDefault(v => v.Id == resourceModel?.DeviceId)?.ParentId;
        // Only the first device-sourced event is taken, after which the subscription completes;
        // Reload subscribes again.
        _disposables.Add(_resourceNotificationService.SubscribeResourceEvents(parentId ?? Guid.Empty)
            .Where(t => t.SourceType == SourceType.Device)
            .Take(1)
            .Subscribe(DeviceEventReceived));

        _resourceModel = resourceModel;
        // A null model counts as online; a null or offline model leaves the fields and the
        // baseline from before untouched.
        IsOffline = resourceModel?.IsOffline ?? false;
        if (_resourceModel != null && !IsOffline)
        {
            Name = resourceModel.Name;
            Remarks = resourceModel.Description;
            IsVisible = resourceModel.Visible;
            NumericId = resourceModel.ShortcutNumberString;
            _encoderOrder = resourceModel.EncoderOrder;
            // Stays null when the device is missing from DeviceList or has no endpoint.
            DeviceIp = DeviceList?.FirstOrDefault(v => v.Id == resourceModel.DeviceId)?.EndPoint?.Host;
            DeviceId = resourceModel.DeviceId;
            // Registered after every field is set, so the load itself isn't seen as a change.
            RegisterProps();
        }
    }

    private void DeviceEventReceived(SystemEvent nvrEvent)
    {
        // Any state other than Connected marks the recorder as unreachable.
        IsNvrConnected = nvrEvent.EventState == EventState.Connected;
    }

    public void Reload()
    {
        // Uses the stored model object, restoring its values and resubscribing for the device
        // state.
        Load(_resourceModel);
    }

    private void RegisterProps()
    {
        // Each baseline is captured in a local, so the closure compares against the value at
        // registration rather than the live field.
        var name = Name;
        RegisterProp(nameof(Name), () => Name != name);

        var remarks = Remarks;
        RegisterProp(nameof(Remarks), () => Remarks != remarks);

        var isVisible = IsVisible;
        // With several inputs selected, visibility always counts as changed, so saving applies it
        // to every input.
        RegisterProp(nameof(IsVisible), () => AreMultipleSelected || IsVisible != isVisible);
    }

    /// <summary>
    /// NumericId, DeviceIp and DeviceId are not sent; the encoder order goes back as loaded.
    /// </summary>
    public ResourcePayloadModel GetModel()
    {
        return new ResourcePayloadModel
        {
            Description = Remarks,
            EncoderOrder = _encoderOrder,
            Name = Name,
            Visible = IsVisible
        };
    }

    /// <summary>
    /// Re-registers after the base reset, so the current values become the new baseline.
    /// </summary>
    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();
        RegisterProps();
    }

    public void Unload()
    {
        SelectedItems.Clear();
        ClearRegistries();
        ResetChangeStatus();
    }

    public override void Dispose()
    {
        // After this, a further Load's subscription would be disposed as soon as it is added to
        // the composite.
        _disposables.Dispose();
        SelectedItems.Clear();
        // Clears the list in place, which also empties it for anyone else holding it.
        DeviceList?.Clear();
        base.Dispose();
    }
}
