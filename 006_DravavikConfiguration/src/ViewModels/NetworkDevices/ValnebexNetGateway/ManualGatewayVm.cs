/*
 * Drives a two-step dialog for adding a gateway by hand. Step 1 sends the entered address and
 * Basic credentials to IGatewayService.CreateGateway. When a non-empty Id comes back, it stores
 * ServerId, reloads NVRs, shows step 2 and subscribes to that server's status events so
 * ServerStatus follows the new gateway. Step 2 posts the nucleus device for that ServerId, reloads
 * devices and closes through CloseDialogCommand; Back deletes the step-1 gateway and returns to
 * step 1. Failures are reported through one reused alert dialog whose text is overwritten before
 * each show.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Helpers;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;

public class ManualGatewayVm : LocaleVm
{
    #region Private members

    private readonly IGatewayService _gatewayService;
    private readonly IResourceService _resourceService;
    private readonly IResourceNotificationService _resourceNotificationService;
    private IDisposable _disposable;
    private string _ipAddress;
    private int _port = 80;
    private bool _secured;
    private string _username;
    private string _password;
    private bool _showStep1;
    private bool _showStep2;
    /// <summary>
    /// The nucleus user name and group start pre-filled, and the user can overwrite both.
    /// </summary>
    private string _nucleusUserName = "admin";
    private string _nucleusPassword;
    private string _nucleusIp;
    private string _nucleusGroup = "Dravavik";

    private readonly IAuditLogger _auditLogger;
    private string serverStatus;
    private string _errorMsg;
    private ICommand _next1Command;
    private DialogVm _alertDialogVm;

    #endregion

    #region Constructor

    public ManualGatewayVm(IGatewayService gatewayService, IResourceService resourceService, IResourceNotificationService resourceNotificationService)
    {
        _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
        _gatewayService = gatewayService;
        _resourceService = resourceService;
        _resourceNotificationService = resourceNotificationService;

        // Reset runs here so the dialog opens on step 1 with no server bound.
        Reset();

        // The alert is built once. Error paths only overwrite its text, and its Ok button hides it
        // through DialogOkCommand.
        _alertDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm
            {
                Content = "Operation Failed",
                OkContent = "Ok",
                IsAddonButtonVisible = false,
                IsCancelVisible = false
            },
            ShowHeader = true,
            Header = "Error on ValnebexNet Gateway",
            OkCommand = DialogOkCommand
        };
    }

    #endregion

    #region Public properties

    public string IpAddress
    {
        get => _ipAddress;
        set => SetProperty(ref _ipAddress, value);
    }

    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    public bool Secured
    {
        get => _secured;
        set => SetProperty(ref _secured, value);
    }

    public string UserName
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string NucleusIp
    {
        get => _nucleusIp;
        set => SetProperty(ref _nucleusIp, value);
    }

    public string NucleusGroup
    {
        get => _nucleusGroup;
        set => SetProperty(ref _nucleusGroup, value);
    }

    public string NucleusUserName
    {
        get => _nucleusUserName;
        set => SetProperty(ref _nucleusUserName, value);
    }

    public string NucleusPassword
    {
        get => _nucleusPassword;
        set => SetProperty(ref _nucleusPassword, value);
    }

    public bool ShowStep1
    {
        get => _showStep1;
        set => SetProperty(ref _showStep1, value);
    }

    public bool ShowStep2
    {
        get => _showStep2;
        set => SetProperty(ref _showStep2, value);
    }

    public Guid ServerId { get; set; }

    public string ServerStatus { get => serverStatus; set => SetProperty(ref serverStatus, value); }

    public string ErrorMsg { get => _errorMsg; set => SetProperty(ref _errorMsg, value); }

    public ICommand CloseDialogCommand { get; set; }

    #endregion

    #region Public commands

    public ICommand Next1Command => _next1Command ??= new DelegateCommand(ExecuteNext1Command);

    /// <summary>
    /// Returns to step 1 and unbinds the server, but leaves the typed field values in place.
    /// </summary>
    public void Reset()
    {
        ShowStep1 = true;
        ServerId = Guid.Empty;
        ServerStatus = "";
    }

    /// <summary>
    /// The spinner and the "Syncing" status are shown before the request. Because the catch does
    /// not rethrow, HideProgressSpinner at the end runs on success, on a rejected response and on
    /// an exception.
    /// </summary>
    private async void ExecuteNext1Command()
    {
        ShowProgressSpinner();
        ServerStatus = "Syncing";

        // Only Host and Port go into the single endpoint. The password is sent as "Basic " plus
        // the Base64 of "user:password"; for example, "admin" and "pw" give "Basic YWRtaW46cHc=".
        var req = new CreateGatewayModel()
        {
            EndPoints = new System.Collections.Generic.List<Dravavik.Common.Models.EndPoint>()
            {
                new Dravavik.Common.Models.EndPoint
                {
                    Host = IpAddress,
                    Port = Port
                }
            },
            Credentials = new Dravavik.Common.Models.Credentials()
            {
                Username = UserName,
                Password = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}"))
            }
        };

        try
        {
            var response = await _gatewayService.CreateGateway(req);

            // A response counts as success only with a non-empty Id. A null response or Guid.Empty
            // shows the alert with the response's Message, which is null when there is no
            // response.
            if (response is not null && response.Id != Guid.Empty)
            {
                // ServerId is stored before Activate, which subscribes by that Id.
                ServerId = response.Id;
                ShowStep1 = false;
                ShowStep2 = true;
                _resourceService.LoadNvrs();
                Activate();
            }
            else
            {
                ((AlertVm)_alertDialogVm.Content).Content = response?.Message;
                ShowDialog(_alertDialogVm);
            }
        }
        catch (Exception ex)
        {
            ((AlertVm)_alertDialogVm.Content).Content = ex.Message;
            ShowDialog(_alertDialogVm);
        }

        HideProgressSpinner();
    }

    public void Activate()
    {
        _disposable?.Dispose();
        // The previous subscription is disposed first, so a single stream remains. Events are
        // filtered to NetworkDevice DeviceStatus, reduced to the latest per 800 ms and handled on
        // the UI dispatcher.
        _disposable = _resourceNotificationService.SubscribeResourceEvents(ServerId)
            .Where(t => t.SourceType == SourceType.NetworkDevice && t.EventType == EventType.DeviceStatus)
            .Sample(TimeSpan.FromMilliseconds(800))
            .ObserveOn(Application.Current?.Dispatcher)
            .Subscribe(NVREventReceived);
    }

    private void NVREventReceived(SystemEvent @event)
    {
        ServerStatus = GetStatus(@event);
    }

    public string GetStatus(SystemEvent @event)
    {
        // Uses the same mapping as the gateway row. A disconnect with ErrorCode "12030" or "5201"
        // gets its own text, and other codes give "Communication Failed". A disconnect without a
        // code, or DeviceAuthorized, gives "Online"; Activated gives "Syncing", Error gives
        // "Offline", and anything else gives an empty string.
        string status = "";
        if (@event.EventState == EventState.Disconnected)
        {
            var errorCode = @event.GetKeyValue("ErrorCode");
            if (errorCode != null)
            {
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

    public void UpdateGatewayStatus()
    {
        // Every stored event for this server is applied in order, so the last matching one in
        // GatewayConfigVm.SystemEvents decides ServerStatus. With no match, ServerStatus is left
        // unchanged.
        foreach (var gatewayEvent in GatewayConfigVm.SystemEvents)
        {
            if (gatewayEvent.SourceId == ServerId)
            {
                ServerStatus = GetStatus(gatewayEvent);
            }
        }
    }

    public void UpdateGatewayStatus(SystemEvent @event, string status)
    {
        // Only a disconnect without an ErrorCode is overridden, which is the case GetStatus
        // reports as "Online". Disconnects that carry an error code keep their text.
        if (@event.SourceId == ServerId && @event.EventState == EventState.Disconnected && @event.GetKeyValue("ErrorCode") == null)
        {
            ServerStatus = status;
        }
    }

    private ICommand _next2Command;

    /// <summary>
    /// ObservesProperty re-queries CanExecuteManAddCommand whenever NucleusIp changes, so step 2
    /// becomes available as a valid address is typed.
    /// </summary>
    public ICommand Next2Command => _next2Command ??= new DelegateCommand(ExecuteNext2Command, CanExecuteManAddCommand)
                        .ObservesProperty(() => NucleusIp);

    private bool CanExecuteManAddCommand()
    {
        var dotCount = NucleusIp?.Count(v => v.Equals('.'));
        if (dotCount != 3)
        {
            return false;
        }
        return IPAddress.TryParse(NucleusIp, out _);
    }

    private async void ExecuteNext2Command()
    {
        try
        {
            // The audit entry is written before the request, so it records an attempt whatever the
            // outcome. If logging throws, the catch shows the alert and no device request is sent.
            await AuditOnSave();
            ShowProgressSpinner();
            // The device endpoint uses a fixed port rather than a user-entered one. Group comes
            // from the field and the provider from ConfigConstants.ValnebexNet.
            var req = new GatewayDeviceModel()
            {
                EndPoint = new Dravavik.Common.Models.EndPoint
                {
                    Host = NucleusIp,
                    Port = 4358
                },
                Credentials = new Dravavik.Common.Models.Credentials()
                {
                    Username = NucleusUserName,
                    Password = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{NucleusUserName}:{NucleusPassword}"))
                },
                Group = _nucleusGroup,
                ProviderId = ConfigConstants.ValnebexNet
            };

           var response =  await _gatewayService.CreateGatewayDevcie(ServerId, req);
            // On success, devices are reloaded from the current resource streams and the dialog is
            // closed if a close command was supplied. A null or empty-Id response only hides the
            // spinner, showing no alert and staying on step 2.
            if (response != null && response.Id != Guid.Empty)
            {
                _resourceService.LoadDevices(_resourceService.ResourceStreamModels);
                CloseDialogCommand?.Execute(null);
            }
            HideProgressSpinner();
        }
        catch (Exception ex)
        {
            HideProgressSpinner();
            ((AlertVm)_alertDialogVm.Content).Content = ex.Message;
            ShowDialog(_alertDialogVm);
        }
    }

    private async Task AuditOnSave()
    {
        var operation = "Update";
        var message = $"{"Gateway"} modification attempted";
        await _auditLogger.Log("ConfigValnebexNetGateway", "Modification", operation, message);
    }

    private ICommand _backCommand;

    public ICommand BackCommand => _backCommand ??= new DelegateCommand(ExecuteBackCommand);

    private ICommand _dialogOkCommand;

    public ICommand DialogOkCommand => _dialogOkCommand ??= new DelegateCommand(ExecuteDialogOkCommand);

    private void ExecuteDialogOkCommand()
    {
        HideDialog(_alertDialogVm);
    }

    private async void ExecuteBackCommand()
    {
        // The gateway created in step 1 is deleted before returning, so pressing Next again sends
        // a fresh create request. ServerId keeps the old value until the next successful create.
        await _gatewayService.DeleteGateway(ServerId);
        ShowStep1 = true;
        ShowStep2 = false;
    }

    #endregion

    public override void Dispose()
    {
        base.Dispose();
        // Releases the status subscription made by Activate.
        _disposable?.Dispose();
    }
}
