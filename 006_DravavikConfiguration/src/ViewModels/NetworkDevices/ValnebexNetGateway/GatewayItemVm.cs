/*
 * Represents one gateway row in a list. Load binds an NVR, links the device whose ParentId matches
 * it, and calls Activate, which subscribes to status events for both. Events are filtered to
 * DeviceStatus from the matching source type, sampled every 800 ms and delivered on the UI
 * dispatcher. GetStatus turns each event into Status or NucleusStatus text, and Dispose ends the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;

internal class GatewayItemVm : ChangeNotifier, INavigationalItem
{
    #region Private members

    private readonly IResourceNotificationService _resourceNotificationService;
    private System.Reactive.Disposables.CompositeDisposable _disposable;

    private Nvr _nvr;
    private Device _device;

    private bool _isSelected;
    private string _nucleusStatus;

    private string _status;

    #endregion

    public GatewayItemVm(IResourceNotificationService resourceNotificationService)
    {
        _resourceNotificationService = resourceNotificationService;
    }

    #region Public properties

    public Guid Id { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// These read through _nvr without null checks, so Load must have run first.
    /// </summary>
    public string IpAddress => _nvr.EndPoint.Host;

    public int Port => _nvr.EndPoint.Port;

    public string Version => _nvr.Version;

    public Nvr Nvr => _nvr;

    public Device Device => _device;

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string NucleusIp => _device?.EndPoint?.Host;

    public string NucleusGroup => _device?.Group;

    public string NucleusStatus
    {
        get => _nucleusStatus;
        set => SetProperty(ref _nucleusStatus, value);
    }

    public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }

    public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }

    public ICommand SelectRowCheckCommand { get; set; }

    #endregion

    #region Internal methods

    public void Load(Nvr nvr, List<Device> devices, ICommand selectRowCheckCommand)
    {
        _nvr = nvr;
        // Only the first device whose ParentId equals the NVR Id is linked. A null list or no
        // match leaves _device null, and the nucleus columns then read null.
        _device = devices?.Where(item => item.ParentId == _nvr.Id).FirstOrDefault();
        Id = nvr.Id;
        SelectRowCheckCommand = selectRowCheckCommand;
        Activate();
    }

    public void Activate()
    {
        // Earlier subscriptions are disposed first, so calling Activate again does not leave two
        // streams feeding the same row.
        _disposable?.Dispose();

        if (_nvr != null)
        {
            // Sample forwards only the latest event from each 800 ms window, so a burst of status
            // changes updates the row at most that often, and a window with no event emits
            // nothing.
            _disposable = new System.Reactive.Disposables.CompositeDisposable
            {
                _resourceNotificationService.SubscribeResourceEvents(_nvr.Id)
                    .Where(t => t.SourceType == SourceType.NetworkDevice && t.EventType == EventType.DeviceStatus)
                    .Sample(TimeSpan.FromMilliseconds(800))
                    .ObserveOn(Application.Current?.Dispatcher)
                    .Subscribe(NVREventReceived)
            };

            // Without a linked device, only the NVR stream exists.
            if (_device != null)
            {
                _disposable.Add(_resourceNotificationService.SubscribeResourceEvents(_device.Id)
                    .Where(t => t.SourceType == SourceType.ValnebexNetNucleus && t.EventType == EventType.DeviceStatus)
                    .Sample(TimeSpan.FromMilliseconds(800))
                    .ObserveOn(Application.Current?.Dispatcher)
                    .Subscribe(DeviceEventReceived));
            }
        }
    }

    private void DeviceEventReceived(SystemEvent @event)
    {
        NucleusStatus = GetStatus(@event);

        // A disconnected nucleus also sets the gateway's own Status to "Online", replacing
        // whatever the NVR stream last set.
        if (@event.EventState == EventState.Disconnected)
        {
            Status = "Online";
        }
    }

    private void NVREventReceived(SystemEvent @event)
    {
        Status = GetStatus(@event);
    }

    #endregion

    #region Private methods

    public string GetStatus(SystemEvent @event)
    {
        // Disconnected with an ErrorCode key gives "Server Not Authorized" for "12030", "Device
        // mismatch" for "5201" and "Communication Failed" for any other value. Disconnected
        // without the key gives "Online", as does DeviceAuthorized. Activated gives "Syncing",
        // Error gives "Offline", and any other state gives an empty string.
        string status = "";
        if (@event.EventState == EventState.Disconnected)
        {
            var errorCode = @event.GetKeyValue("ErrorCode");
            if (errorCode != null)
            {
                // This assignment is always replaced by one of the three branches below.
                status = "Online";

                if (errorCode.Value == "12030")
                {
                    status = "Server Not Authorized";
                }
                else if (errorCode.Value == "5201")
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
        else if (@event.EventState == EventState.Activated)
        {
            status = "Syncing";
        }
        else if (@event.EventState == EventState.Error)
        {
            status = "Offline";
        }
        else if (@event.EventState == EventState.DeviceAuthorized)
        {
            status = "Online";
        }
        return status;
    }

    #endregion

    public override void Dispose()
    {
        // Base disposal runs first, then the event subscriptions are released.
        base.Dispose();
        _disposable?.Dispose();
    }
}
