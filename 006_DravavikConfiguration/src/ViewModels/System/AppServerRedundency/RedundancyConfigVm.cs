/*
 * Runs the App Server Redundancy settings section. It loads the current redundancy setting from
 * the quick-config service and publishes the server nodes and shared network values for binding.
 * It drives a two-page setup dialog and a single confirm dialog that is reused for both switching
 * servers and clearing the setting. Switch results arrive on the notification service's switch
 * stream, which triggers a reload. A throttled internal subject hides the spinner if that
 * notification never comes. License and authorization streams keep IsLicensed current.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency;

internal class RedundancyConfigVm : ConfigSectionBaseVm
{
    private readonly AlertVm _alertVm;
    private readonly IConfigNotificationService _configNotificationService;
    private readonly AlertVm _confirmAlertVm;
    private readonly DialogVm _confirmDialogVm;
    private readonly DialogVm _dialogVm;
    private readonly DialogVm _errorDialogVm;
    private readonly ILicenseService _licenseService;
    private readonly CompositeDisposable _disposables = new();

    private readonly ISystemLogger _logger;
    private readonly IQuickConfigService _quickConfigService;
    private readonly RedundencyDialogVm _redundancyDialogVm;
    /// <summary>
    /// Pulsed once after a successful switch request. The constructor throttles it to 70 seconds as
    /// a fallback that hides the spinner.
    /// </summary>
    private readonly SubjectBase<object> _subjSwitch = new Subject<object>();
    private ICommand? _cancelCommand;
    private ICommand? _clearCommand;
    private ICommand? _configCommand;
    private bool _isConfigured;
    /// <summary>
    /// Chooses what the shared confirm dialog's OK does: true switches servers and false clears the
    /// setting. Each Show*ConfirmDialog method sets it before showing the dialog, so the two flows
    /// never need separate dialogs.
    /// </summary>
    private bool _isSwitchServer;

    private DelegateCommand? _nextCommand;

    private ObservableCollection<ServerNodeItemVm> _serverNodeItems;
    /// <summary>
    /// Last result of Load. ExecuteConfigCommand hands it to the setup dialog, and it can be null
    /// if the service returned nothing.
    /// </summary>
    private Dravavik.Configuration.Models.ResponseRedundencyModel _setting;
    private string _sharedIpAddress;
    private string _shareGatewayName;
    private string _subNetMask;
    private ICommand? _switchCancelCommand;
    private ICommand? _switchOkCommand;
    /// <summary>
    /// Set only after SwitchServer reports success. It is cleared when a switch notification
    /// reloads the page, and it gates the 70-second spinner fallback.
    /// </summary>
    private bool _switchOperationInProgress;
    private ICommand? _switchServerCommand;

    private ICommand? _errorDialogCancelCommand;

    public RedundancyConfigVm(IQuickConfigService quickConfigService, IConfigNotificationService configNotificationService,
        ILoggerFactory loggerFactory, ILicenseService licenseService)
    {
        _quickConfigService = quickConfigService;
        _licenseService = licenseService;
        _configNotificationService = configNotificationService;
        _logger = loggerFactory.GetSystemLogger(Dravavik.Common.Modules.ConfigModule);
        DisplayName = "App Server Redundancy";
        IconKey = ConfigIconKeys.AppServerRedundancy;
        SectionCategory = SectionCategory.System;
        Order = 4;
        // The inner dialog view model gets the page's own Cancel and Next commands, so buttons
        // inside its content run the same handlers as the outer dialog.
        _redundancyDialogVm = new RedundencyDialogVm(quickConfigService)
            { CancelCommand = DialogCancelCommand, NextCommand = NextCommand };
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 696,
            Height = 617,
            Header = "Redundant Application Servers Settings",
            ShowHeader = true,
            Content = _redundancyDialogVm,
            CancelCommand = DialogCancelCommand,
            OkCaptionKey = "save"
        };

        _alertVm = new AlertIconVm
        {
            Content = _localeService.GetLocaleString("16000"),
            IsCancelVisible = false
        };
        // Cancel and OK both just close this dialog. Its alert text is rewritten by
        // ShowConnectErrorDialog or ShowSettingErrorDialog before each showing.
        _errorDialogVm = new DialogVm
        {
            Margin = new Thickness(10, 50, 0, 0),
            Width = 450,
            Height = 200,
            Content = _alertVm,
            Header = "Error on App Server Redundancy",
            CancelCommand = ErrorDialogCancelCommand,
            OkCommand = ErrorDialogCancelCommand,
            ShowHeader = true,
            ShowActionButtons = false
        };

        _confirmAlertVm = new AlertVm
        {
            Content = _localeService.GetLocaleString("as_redundancy_switch_wrn"),
            OkContent = _localeService.GetLocaleString("as_redundancy_confirm")
        };
        // Shared by the switch and clear flows. Header and alert content are overwritten every
        // time it is shown, so the values set here only apply until the first Show call.
        _confirmDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            Content = _confirmAlertVm,
            Header = _localeService.GetLocaleString("as_redundancy_switch"),
            CancelCommand = SwitchCancelCommand,
            OkCommand = SwitchOkCommand
        };

        ValidateLicense();

        // With Rx Throttle, only the last event is passed on, once 500 ms pass with no new event,
        // so a burst of switch notifications causes one reload. The reload happens only while this
        // section is selected.
        configNotificationService.RasSwitchStream.Throttle(TimeSpan.FromMilliseconds(500))
            .Subscribe(_ =>
            {
                if (IsSelected)
                {
                    ShowSpinner = false;
                    _switchOperationInProgress = false;
                    Load();
                }
            });
        // If no switch notification has cleared the in-progress flag 70 seconds after the last
        // pulse, the spinner is hidden anyway. The flag itself stays set.
        _subjSwitch.Throttle(TimeSpan.FromSeconds(70))
            .Subscribe(_ =>
            {
                if (_switchOperationInProgress) ShowSpinner = false;
            });
    }

    public ICommand ClearCommand => _clearCommand ??= new DelegateCommand(ExecuteClearCommand);

    public ICommand ConfigCommand => _configCommand ??= new DelegateCommand(ExecuteConfigCommand);

    public ICommand DialogCancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);


    public bool IsConfigured
    {
        get => _isConfigured;
        set => SetProperty(ref _isConfigured, value);
    }

    /// <summary>
    /// Whether Next is enabled depends on the dialog's current page. ExecuteNextCommand therefore
    /// raises RaiseCanExecuteChanged after every step.
    /// </summary>
    public DelegateCommand NextCommand => _nextCommand ??= new DelegateCommand(ExecuteNextCommand, CanExecuteNextCommand);

    public ObservableCollection<ServerNodeItemVm> ServerNodeItems
    {
        get => _serverNodeItems;
        set
        {
            _ = SetProperty(ref _serverNodeItems, value);
        }
    }

    public string SharedIpAddress
    {
        get => _sharedIpAddress; set => SetProperty(ref _sharedIpAddress, value);
    }

    public string ShareGatewayName
    {
        get => _shareGatewayName; set => SetProperty(ref _shareGatewayName, value);
    }

    public string SubNetMask
    {
        get => _subNetMask; set => SetProperty(ref _subNetMask, value);
    }

    public ICommand SwitchCancelCommand => _switchCancelCommand ??= new DelegateCommand(ExecuteSwitchCancelCommand);

    public ICommand SwitchOkCommand => _switchOkCommand ??= new DelegateCommand(ExecuteSwitchOkCommand);

    public ICommand SwitchServerCommand => _switchServerCommand ??= new DelegateCommand(ExecuteSwitchServerCommand);

    public ICommand ErrorDialogCancelCommand => _errorDialogCancelCommand ??= new DelegateCommand(ExecuteErrorDialogCancelCommand);

    public override void Dispose()
    {
        base.Dispose();
        _disposables.Dispose();
    }
    
    public override async Task Handle(object? metaInfo)
    {
        // Reset before loading so that a setting with no nodes leaves the page shown as
        // unconfigured. Load is async void, so the audit entry is written without waiting for the
        // load to finish.
        IsConfigured = false;
        Load();
        await _auditLogger.Log("ConfigAppServerRedundancy", "Navigation", "Click", "Clicked to: AppServer-Redundancy");
    }

    public void ShowClearConfirmDialog()
    {
        _isSwitchServer = false;
        _confirmDialogVm.Header = _localeService.GetLocaleString("as_redundancy_confirm_delete_header");
        _confirmAlertVm.Content = _localeService.GetLocaleString("as_redundancy_confirm_delete");
        ShowDialog(_confirmDialogVm);
    }
    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigAppServerRedundancy", "Modification", "Update", "AppServerRedundancy modified");
    }

    private bool CanExecuteNextCommand()
    {
        return _redundancyDialogVm.CanExecuteNext();
    }

    private void ExecuteCancelCommand()
    {
        HideDialog(_dialogVm);
    }

    private void ExecuteClearCommand()
    {
        ShowClearConfirmDialog();
    }

    private void ExecuteConfigCommand()
    {
        // Reset clears the previous dialog state before the latest fetched setting is applied.
        _redundancyDialogVm.Reset();
        _redundancyDialogVm.Load(_setting);
        ShowDialog(_dialogVm);
    }

    /// <summary>
    /// Two-step wizard. On page 1 it fetches backup server info and advances to page 2 only on
    /// success. On page 2 it saves, and a null response means success. Any exception is swallowed,
    /// so the dialog simply stays as it is.
    /// </summary>
    private async void ExecuteNextCommand()
    {
        try
        {
            if (_redundancyDialogVm.Page == 2)
            {
                var resp = await _redundancyDialogVm.SaveSetting();
                if (resp == null)
                {
                    HideDialog(_dialogVm);
                    Load();
                    await AuditOnSave();
                }
                else
                {
                    // A non-null response carries a code that is used as the locale key of the
                    // error message.
                    ShowSettingErrorDialog(resp.Code);
                }
            }
            else if (_redundancyDialogVm.Page == 1)
            {
                var isInfoRetrieved = await _redundancyDialogVm.GetBackUpServerInfo();
                if (!isInfoRetrieved) ShowConnectErrorDialog();
                else _redundancyDialogVm.Page++;
            }

            NextCommand?.RaiseCanExecuteChanged();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void ExecuteSwitchCancelCommand()
    {
        HideDialog(_confirmDialogVm);
    }

    /// <summary>
    /// The confirm dialog closes first in both branches. The branch is chosen by _isSwitchServer,
    /// which was set when the dialog was opened.
    /// </summary>
    private async void ExecuteSwitchOkCommand()
    {
        try
        {
            HideDialog(_confirmDialogVm);
            if (_isSwitchServer)
            {
                ShowSpinner = true;
                var resp = await _quickConfigService.SwitchServer();
                // On success the spinner stays on. It is cleared by the switch notification
                // reload, or by the 70-second fallback.
                if (resp)
                {
                    _switchOperationInProgress = true;
                    _subjSwitch.OnNext(new object());
                    // after success, event stream will be triggered
                }
                else
                {
                    ShowSpinner = false;
                }
            }
            else
            {
                ShowSpinner = true;
                try
                {
                    var isDeleted = await _quickConfigService.DeleteRedundancySetting(10);

                    // A successful delete reloads the page. A failed delete logs the user out
                    // instead of showing an error.
                    if (isDeleted)
                    {
                        IsConfigured = false;
                        Load();
                        _logger?.Debug("Load Redundancy setting after clear");
                    }
                    else
                    {
                        ShowSpinner = false;
                        _logger?.Debug("Start Logout  after clear Redundancy setting");
                        _authService.Logout();
                    }
                }
                catch (OperationCanceledException)
                {
                    ShowSpinner = false;
                    _logger?.Debug("Cancel clear Redundancy setting");
                }
            }
        }
        catch (Exception)
        {
            ShowSpinner = false;
        }
    }

    private void ExecuteSwitchServerCommand()
    {
        ShowSwitchConfirmDialog();
    }

    private void ExecuteErrorDialogCancelCommand()
    {
        HideDialog(_errorDialogVm);
    }

    /// <summary>
    /// Async void, so callers cannot await it. Fields are updated only when the fetched setting has
    /// at least one node. Otherwise the previous values and IsConfigured are left as they were,
    /// which is why Handle and the clear flow reset IsConfigured first.
    /// </summary>
    private async void Load()
    {
        try
        {
            ShowSpinner = true;
            _setting = await _quickConfigService.GetRedundancySetting();
            if (_setting?.Nodes?.Any() == true)
            {
                // Select is lazy. The node mapping, including each RasServerStatus lookup, runs
                // only when the ObservableCollection constructor below enumerates it. An exception
                // there happens after the shared network fields have already been updated.
                var nodeItems = _setting.Nodes.Select(v => new ServerNodeItemVm
                {
                    Id = v.Id,
                    IP = v.Host,
                    AdapterName = v.AdapterName,
                    IsActive = v.Active,
                    Name = v.Name,
                    ServerType = v.Active ? "Active Application Server" : "Standby Application Server",
                    Status = RasServerStatus(v.Id)
                });

                var shared = _setting.Shared;
                SharedIpAddress = shared.IPAddress;
                ShareGatewayName = shared.DefaultGateway;
                // The setting stores the subnet as a bit count. GetSubNetMask converts it to the
                // mask string shown on the page.
                SubNetMask = Services.NetworkDevices.QuickConfigService.GetSubNetMask(shared.SubnetBits);
                // A new collection is assigned rather than the existing one being mutated, so
                // SetProperty raises a change notification for the whole list.
                ServerNodeItems = new ObservableCollection<ServerNodeItemVm>(nodeItems);
                IsConfigured = true;
            }
            ShowSpinner = false;
        }
        catch (Exception)
        {
            ShowSpinner = false;
        }
    }

    private bool RasServerStatus(string id)
    {
        // Guid.Parse throws FormatException when the node id is not a GUID. That surfaces during
        // enumeration in Load, where the catch only hides the spinner.
        var status = _configNotificationService.GetRasServerStatus(Guid.Parse(id));
#pragma warning disable CA1416
        return status == EventState.Running;
#pragma warning restore CA1416
    }

    private void ShowConnectErrorDialog()
    {
        _alertVm.Content = _localeService.GetLocaleString("16000");
        ShowDialog(_errorDialogVm);
    }

    private void ShowSettingErrorDialog(int errorCode)
    {
        // The localized message for the error code is used as a format template, with the selected
        // primary IP as argument {0}.
        _alertVm.Content = string.Format(_localeService.GetLocaleString(errorCode.ToString()), _redundancyDialogVm.SelectedPrimaryIP);
        ShowDialog(_errorDialogVm);
    }

    private void ShowSwitchConfirmDialog()
    {
        _isSwitchServer = true;
        _confirmDialogVm.Header = _localeService.GetLocaleString("as_redundancy_switch");
        _confirmAlertVm.Content = _localeService.GetLocaleString("as_redundancy_switch_wrn");
        ShowDialog(_confirmDialogVm);
    }

    private void ValidateLicense()
    {
        // Null license values are skipped. The expiry flag is only stored here, so IsLicensed is
        // not recomputed until the next authorization update.
        _disposables.Add(_licenseService.LicenseStream.Where(v => v != null)
            .Subscribe(v => _isLicenseExpired = v.GetValueOrDefault()));

        GetAuthZStream();
        _disposables.Add(_authZService.AuthUpdateStream.Subscribe(_ =>
        {
            // For example, redundancy allowed and license not expired gives true. An expired
            // license gives false even when redundancy is allowed.
            IsLicensed = _authZService.LicAllowRedundancy && !_isLicenseExpired;
        }));
    }
}
