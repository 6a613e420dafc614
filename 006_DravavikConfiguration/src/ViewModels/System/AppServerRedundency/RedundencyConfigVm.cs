/*
 * Manages the app server redundancy section: it loads the current redundancy setting into node
 * rows and shared network fields, runs a two-page configuration wizard inside a dialog, and asks
 * for confirmation before switching the active server or clearing the setting. One confirmation
 * dialog serves both actions, and _isSwitchServer, set when it opens, decides which one OK
 * performs. A spinner covers each service call; after a switch request it stays up until a
 * throttled switch notification reloads the section or a 70-second timer hides it. Licensing is
 * tracked from the license and authorization streams into IsLicensed.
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
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels;
using Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency;

internal class RedundencyConfigVm : ConfigSectionBaseVm
{
    private readonly IQuickConfigService _quickConfigService;
    private readonly IConfigNotificationService _configNotificationService;
    private readonly DialogVm _dialogVm;
    private readonly AlertVm _alertVm;
    private readonly DialogVm _wdialogVm;
    private readonly AlertVm _confirmhAlermVm;
    private readonly DialogVm _confirmDialogVm;
    private IDisposable _disposable;
    private readonly RedundencyDialogVm _redundencyDialogVm;
    private readonly ILicenseService _licenseService;

    private readonly ISystemLogger _logger;

    /// <summary>
    /// Fed once per successful switch request; its 70-second throttle fires only when no further
    /// request arrives within that time.
    /// </summary>
    private readonly Subject<object> _subjSwitch = new Subject<object>();


    private bool _isConfigured;
    private string _sharedIpAddress;
    private string _shareGatewayName;
    private string _subNetMask;
    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    public bool IsConfigured
    {
        get { return _isConfigured; }
        set { SetProperty(ref _isConfigured, value); }
    }

    public string SharedIpAddress
    {
        get { return _sharedIpAddress; }
        set { SetProperty(ref _sharedIpAddress, value); }
    }

    public string ShareGatewayName
    {
        get { return _shareGatewayName; }
        set { SetProperty(ref _shareGatewayName, value); }
    }

    public string SubNetMask
    {
        get { return _subNetMask; }
        set { SetProperty(ref _subNetMask, value); }
    }

    public RedundencyConfigVm(IQuickConfigService quickConfigService, IConfigNotificationService configNotificationService, ILoggerFactory loggerFactory, ILicenseService licenseService)
    {
        _quickConfigService = quickConfigService;
        _licenseService = licenseService;
        _configNotificationService = configNotificationService;
        _logger = loggerFactory.GetSystemLogger(Dravavik.Common.Modules.ConfigModule);
        DisplayName = "App Server Redundency";
        IconKey = ConfigIconKeys.AppServerRedundancy;
        SectionCategory = SectionCategory.System;
        Order=4;
        // The wizard shares this view model's Cancel and Next commands, so its buttons run
        // ExecuteCancelCommand and ExecuteNextCommand here.
        _redundencyDialogVm = new RedundencyDialogVm(quickConfigService)
        {
            CancelCommand = DialogCancelCommand,
            NextCommand = NextCommand
        };
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 696,
            Height = 617,
            Header = "Redundant Application Servers Settings",
            ShowHeader = true,
            Content = _redundencyDialogVm,
            CancelCommand = DialogCancelCommand,
            OkCaptionKey = "save"
        };

        // Reused for connection and save errors; the show methods overwrite Content before
        // displaying _wdialogVm.
        _alertVm = new AlertIconVm
        {
            Content = _localeService.GetLocaleString("16000"),
            IsCancelVisible=false
            
        };

        _wdialogVm = new DialogVm
        {
            Margin = new Thickness(10, 50, 0, 0),
            Width = 450,
            Height = 200,
            Content = _alertVm,
            Header = "Error on App Server Redundancy",
            CancelCommand = WDialogCancelCommand,
            OkCommand = WDialogCancelCommand,
            ShowHeader = true,
            ShowActionButtons = false
        };

        _confirmhAlermVm = new AlertVm
        {
            Content = _localeService.GetLocaleString("as_redundancy_switch_wrn"),
            OkContent=_localeService.GetLocaleString("as_redundancy_confirm"),
        };
        // Header and text are overwritten by ShowSwitchConfirmDialog or ShowClearConfirmDialog
        // each time it opens.
        _confirmDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            Content=_confirmhAlermVm,
            Header = _localeService.GetLocaleString("as_redundancy_switch"),
            CancelCommand = SwitchCancelCommand,
            OkCommand = SwitchOkCommand
        };

        ValidateLicense();
        // Throttle waits for 500 ms without further notifications, so a burst of switch events
        // causes one reload; while the section is not selected the event is ignored and the
        // spinner and in-progress flag stay as they are.
        configNotificationService.RasSwitchStream.Throttle(TimeSpan.FromMilliseconds(500))
           .Subscribe(v =>
           {
              
               if (IsSelected)
               {
                   ShowSpinner = false;
                   _switchOperationInProgress = false;
                   Load();
               }
           });

        _subjSwitch.Throttle(TimeSpan.FromSeconds(70))
            .Subscribe(v =>
            {
                // Only hides the spinner; the in-progress flag stays set until a switch
                // notification arrives while the section is selected.
                if (_switchOperationInProgress)
                {
                    ShowSpinner = false;
                }
            });

    }

    #region License
    private void ValidateLicense()
    {

        // Null license values are skipped, so the expired flag keeps its last known value.
        _disposables.Add(_licenseService.LicenseStream
                .Where(v => v.HasValue)
                .Subscribe(v => { _isLicenseExpired = (v.Value); }));
        GetAuthZStream();

        _disposables.Add(_authZService.AuthUpdateStream.Subscribe(l =>

        {
            // IsLicensed is recomputed only on authorization updates, so a change in license
            // expiry shows up at the next authorization update.
            IsLicensed = _authZService.LicAllowRedundancy && !_isLicenseExpired;
        }));
    }



    #endregion
    #region Next Cancel Commands
    private DelegateCommand _nextCommand;
    public DelegateCommand NextCommand => _nextCommand ??= new DelegateCommand(ExecuteNextCommand, CanExecuteNextCommand);
    private bool CanExecuteNextCommand()
    {
        return _redundencyDialogVm.CanExecuteNext();
    }

    private ICommand _cancelCommand;
    public ICommand DialogCancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

    private ICommand _wCancelCommand;
    public ICommand WDialogCancelCommand => _wCancelCommand ?? (_wCancelCommand = new DelegateCommand(ExecuteWCancelCommand));

    private ICommand _switchCancelCommand;
    public ICommand SwitchCancelCommand => _switchCancelCommand ?? (_switchCancelCommand = new DelegateCommand(ExecuteSwitchCancelCommand));

    /// <summary>
    /// Set after a successful switch request and cleared by the switch notification handler.
    /// </summary>
    private bool _switchOperationInProgress;

    private bool? _deleteStatus = null;
    public ICommand SwitchOkCommand => _switchOkCommand ?? (_switchOkCommand = new DelegateCommand(ExecuteSwitchOkCommand));

    /// <summary>
    /// The dialog is hidden before the service call, and _isSwitchServer, set when it was opened,
    /// picks switching or clearing.
    /// </summary>
    private async void ExecuteSwitchOkCommand()
    {
        HideDialog(_confirmDialogVm);
        if (_isSwitchServer == true)
        {
            ShowSpinner = true;
            var status = await _quickConfigService.SwitchServer();
            // On success the spinner stays up for the 70-second fallback; on failure it is hidden
            // at once.
            if (status)
            {
                _switchOperationInProgress = true;
                _subjSwitch.OnNext(new object());
            }
            else
                ShowSpinner = false;
        }
        else
        {
            ShowSpinner = true;
            try
            {

                var status = await _quickConfigService.DeleteRedundancySetting(10);
                // True means the setting was cleared, so the section reloads; false or null logs
                // the user out.
                if (status == true)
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
                // A cancelled delete only hides the spinner; the setting is left as it was.
                ShowSpinner = false;
                _logger?.Debug("Cancel clear Redundancy setting");
            }
        }

    }
    private void ExecuteSwitchCancelCommand()
    {
        HideDialog(_confirmDialogVm);
    }

    private void ExecuteWCancelCommand()
    {
        HideDialog(_wdialogVm);
    }
    private void ExecuteCancelCommand()
    {
        HideDialog(_dialogVm);
    }


    #endregion

    public ICommand ConfigCommand => _ConfigCommand ?? (_ConfigCommand = new DelegateCommand(ExecuteConfigCommand));
    public ICommand SwitchServerCommand => _switchServerCommand ?? (_switchServerCommand = new DelegateCommand(ExecuteSwitchServerCommand));
    private ICommand _switchOkCommand;
    private ICommand _ConfigCommand;
    /// <summary>
    /// Page 1 checks the backup server and advances to page 2 only when it is reachable; page 2
    /// saves, where a null result from SaveSetting means success and a non-null one carries an
    /// error code. Page 2 returns early, so CanExecuteChanged is raised only after a page-1 step,
    /// when the page may have changed.
    /// </summary>
    private async void ExecuteNextCommand()
    {
        if (_redundencyDialogVm.Page == 2)
        {
            var issaved = await _redundencyDialogVm.SaveSetting();
            if (issaved == null)
            {
                HideDialog(_dialogVm);
                Load();
                // Load is async void, so the audit entry is written without waiting for the reload
                // to finish.
                await AuditOnSave();
            }
            else
            {
                ShowSettingErrorDialog(issaved.Code);
            }
            return;
        }
        else if (_redundencyDialogVm.Page == 1)
        {
            var isServerConnected = await _redundencyDialogVm.GetBackUpServerInfo();
            if (!isServerConnected)
            {
                ShowConnectErrorDialog();
            }
            else
            _redundencyDialogVm.Page++;
        }
        (NextCommand)?.RaiseCanExecuteChanged();
    }
    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigAppServerRedundancy",
          "Modification", "Update",
          "AppServerRedundancy modified");
    }
    private void ShowConnectErrorDialog()
    {
        _alertVm.Content = _localeService.GetLocaleString("16000");
        ShowDialog(_wdialogVm);
    }

    private void ShowSettingErrorDialog(int errorCode)
    {
        // The error code doubles as the locale key, and the selected primary IP fills the string's
        // first placeholder: code 123 reads locale string "123".
        _alertVm.Content = string.Format(_localeService.GetLocaleString(errorCode.ToString()),
            _redundencyDialogVm.SelectedPrimaryIP);
        ShowDialog(_wdialogVm);
    }


    private void ExecuteSwitchServerCommand()
    {
        ShowSwitchConfirmDialog();

    }
    private void ShowSwitchConfirmDialog()
    {
        _isSwitchServer = true;
        _confirmDialogVm.Header = _localeService.GetLocaleString("as_redundancy_switch");
        _confirmhAlermVm.Content = _localeService.GetLocaleString("as_redundancy_switch_wrn");
        ShowDialog(_confirmDialogVm);
    }
    public void ShowClearConfirmDialog()
    {
        _isSwitchServer = false;
        _confirmDialogVm.Header = _localeService.GetLocaleString("as_redundancy_confirm_delete_header");
        _confirmhAlermVm.Content = _localeService.GetLocaleString("as_redundancy_confirm_delete");
        ShowDialog(_confirmDialogVm);
    }

    private ICommand _switchServerCommand;




    public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new DelegateCommand(ExecuteClearCommand));
    private void ExecuteClearCommand()
    {
        ShowClearConfirmDialog();

    }


    private ICommand _clearCommand;

    /// <summary>
    /// The wizard is reset and then filled from the last loaded setting, which stays null until a
    /// load has completed.
    /// </summary>
    private void ExecuteConfigCommand()
    {
        _redundencyDialogVm.Reset();
        _redundencyDialogVm.Load(_setting);
        ShowDialog(_dialogVm);
    }

    /// <summary>
    /// IsConfigured is cleared first so the section shows as unconfigured unless the reload finds
    /// nodes; the navigation audit runs without waiting for the reload.
    /// </summary>
    public override async Task Handle(object metaInfo)
    {
        IsConfigured = false;
        Load();
        await _auditLogger.Log("ConfigAppServerRedundancy",
          "Navigation", "Click",
          "Clicked to: AppServer-Redundancy");
    }

    private bool _isSwitchServer;
    private ObservableCollection<ServerNodeItemVm> _serverNodeItems;

    public ObservableCollection<ServerNodeItemVm> ServerNodeItems
    {
        get { return _serverNodeItems; }
        set { SetProperty(ref _serverNodeItems, value); }
    }

    private ResponseRedundencyModel _setting;
    private async void Load()
    {
        ShowSpinner = true;

        _setting = await _quickConfigService.GetRedundancySetting();
        // With no setting or no nodes, the previous node rows and shared fields remain and
        // IsConfigured keeps its value.
        if (_setting?.Nodes?.Any() == true)
        {

            // Select is lazy, so RasServerStatus runs per node when the ObservableCollection below
            // enumerates it; each node Id must be GUID text, as Guid.Parse throws FormatException
            // otherwise.
            var nodes = _setting.Nodes.Select(v => new ServerNodeItemVm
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
            // The subnet mask is a fixed value, not read from the setting.
            SubNetMask = "255.255.252.0";
            ServerNodeItems = new ObservableCollection<ServerNodeItemVm>(nodes);
            IsConfigured = true;
        }

        // Hidden after the fetch whether or not nodes were found.
        ShowSpinner = false;
    }
    private bool RasServerStatus(string id)
    {
        // Only the Running state counts as online; every other state gives false.
        var status = _configNotificationService.GetRasServerStatus(Guid.Parse(id));
        return status == EventState.Running;
    }

    /// <summary>
    /// Disposing _disposables ends the license and authorization subscriptions added in
    /// ValidateLicense.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _disposables.Dispose();
    }
}
