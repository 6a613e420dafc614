/*
 * Shell view model that turns the login, user settings, license, alarm and server status streams
 * into bindable properties for the main window, and runs the steps around login and logout. The
 * constructor wires every subscription. OnLogin and OnLogout navigate, restore or save the view
 * layout through the view manager, and attach or drop the VAX result subscription. A
 * PreLogoutEvent covers the window with a spinner dialog before IsLoggedIn goes false. Setting
 * MonitorPerformance to true starts a background loop that samples total CPU load into
 * CpuPerformance once per second until the flag is cleared.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Helpers;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

using Unity;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;

namespace Dravavik.Bootstrapper.ViewModels;

public class ShellVm : ModuleVmBase
{
    /// <summary>
    /// Unity sets these [Dependency] properties after the constructor has run, so the constructor
    /// must not use them; only the profile menu handler reads them.
    /// </summary>
    [Dependency] public UserSettingsVm UserSettingsVm { get; set; }
    [Dependency] public LoginVm LoginVm { get; set; }
    [Dependency] public DownloadResourceVm DownloadResourceVm { get; set; }
    [Dependency] public AboutUSVm AboutUSVM { get; set; }

    private IDisposable _subscription;
    private IDisposable _vaxNotifSubscription;
    private ISystemLogger _logger;
    private IAuthService _authService;
    private IViewManager _viewManager;
    private IDialogService _dialogService;
    private INavigationService _navigationService;
    private IUserSettingsService _userSettingsService;
    private IVaxService _vaxService;
    private INotificationService _notificationService;
    private IServerStatusNotifier _serverStatusNotifier;

    public ShellVm(IDialogService dialogService, IViewManager viewManager, IAuthService authService, ILoggerFactory loggerFactory,
        INavigationService navigationService, IEventAggregator eventAggregator, IUserSettingsService userSettingsService,
        INotificationService notificationService, ILicenseService licenseService, IVaxService vaxService, IServerStatusNotifier serverStatusNotifier)
    {
        _eventAggregator = eventAggregator;
        _dialogService = dialogService;
        DetachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(DetachView);
        _viewManager = viewManager;
        _authService = authService;
        _navigationService = navigationService;
        _userSettingsService = userSettingsService;
        _notificationService = notificationService;
        // The logger is created under the base class's ModuleName.
        _logger = loggerFactory.GetSystemLogger(ModuleName);
        _vaxService = vaxService;
        // Each alarm event replaces the current notification; OnLogout clears it back to null.
        _eventAggregator.GetEvent<AlarmTriggerEvent>().Subscribe((v) => AlarmNotification = v);
        SubscribeLocaleChange();
        Init();

        // Only LocalSettings is copied, so an emission that is null or has no LocalSettings keeps
        // the previous values.
        _userSettingsService.UserSettingsStream.Subscribe(v => {
            if (v?.LocalSettings != null)
            {
                ShowClientMonitoringIcon = v.LocalSettings.ShowClientMonitoringIcon; 
                IsShowNumericIDsOnMonitors = v.LocalSettings.IsShowNumericIDsOnMonitors;
            }
        });
        // Zip pairs emissions by position: the first login with the first settings value, the
        // second login with the second, and so on. After the Where, l is always true, so the
        // result rests on the paired settings' ShowClientMonitoringIcon; null settings give false.
        _authService.LoginStatusStream.Where(v => v).Zip(_userSettingsService.UserSettingsStream,
            (l, u) => (l, u)).Subscribe(v => {
                (bool l, UserSettingsModel u) = v;
                MonitorPerformance = l && u?.LocalSettings?.ShowClientMonitoringIcon == true;
            });
        serverStatusNotifier.ServerStatus.Subscribe(v => AppServerStatus = v);

        // Null license values are dropped; otherwise the expired flag is taken from Value.
        licenseService.LicenseStream.Where(v => v != null).
            Subscribe(v => IsLicenseExpired = v.Value);

        // One spinner is reused for every logout and is hidden again in OnLogout.
        _spinnerVm = new SpinnerVm()
        {
            CaptionKey = "logging_off"
        };
        _eventAggregator.GetEvent<PreLogoutEvent>().Subscribe(() => {
            // NaN width and height with Stretch let the headerless, opaque dialog fill the
            // available area instead of taking a fixed size.
            DialogVm dialog = new DialogVm()
            {
                Margin = new Thickness(0, 0, 0, 0),
                IsOpaque = true,
                Width = double.NaN,
                Height = double.NaN,
                VerticalAlignment = VerticalAlignment.Stretch,
                Content = _spinnerVm,
                ShowHeader = false
            };
            _spinnerVm.ShowProgressSpinner();
            ShowDialog(dialog);
            // IsLoggedIn is cleared on a thread-pool thread, so this handler returns once the
            // dialog is shown without waiting for that property change.
            _ = Task.Run(() => IsLoggedIn = false);
        });
    }

    /// <summary>
    /// Disposing the VAX subscription first means no toast is raised during the rest of the logout.
    /// The layout is saved after the view manager's logout, and only while the license is not
    /// expired. MonitorPerformance = false ends the CPU loop after its current wait.
    /// </summary>
    protected override void OnLogout()
    {
        _vaxNotifSubscription?.Dispose();
        _vaxNotifSubscription = null;
        _notificationService.ResetEvent(EventType.VaxResult);
        _spinnerVm.HideProgressSpinner();
        base.OnLogout();
        _viewManager.OnLogout();
        ExecuteSaveState();
        _dialogService.HideDialog(null);
        _dialogService.HideDialog(null);
        MonitorPerformance = false;
        AlarmNotification = null;
        IsLicenseExpired = false;
    }

    /// <summary>
    /// Opens the monitoring module in the MainView region. Layout is restored here only once
    /// _appLoaded is set, which happens the first time ExecuteLoadState runs (through
    /// LoadStateCommand), so a login before that skips the restore.
    /// </summary>
    protected override void OnLogin()
    {
        IsLoggedIn = true;
        base.OnLogin();
        _navigationService.Navigate(Modules.MonitoringModule, null, RegionNames.MainView);
        _viewManager.OnLogin();
        if (_appLoaded)
        {
            ExecuteLoadState();
        }
        SubscribeVaxEvents();
    }

    /// <summary>
    /// Only events whose SourceId the VAX service accepts produce a toast. The handle is stored so
    /// OnLogout can dispose it.
    /// </summary>
    private void SubscribeVaxEvents()
    {
        // the delay is needed because the VAX event with the deleted execution plan
        // arrives at the client before the user's log-in is completed, which causes an issue with displaying toast messages
        _vaxNotifSubscription = _notificationService.Subscribe(EventType.VaxResult, true)
            .Delay(TimeSpan.FromMilliseconds(500)).
            Where(v => _vaxService.ValidateRequest(v.SourceId)).Subscribe(ShowVaxToastNotification);
    }

    /// <summary>
    /// An ErrorCode of exactly "0" shows the success toast; any other value shows the failure
    /// toast.
    /// </summary>
    private void ShowVaxToastNotification(SystemEvent v)
    {
        KeyValue result = v.GetKeyValue("ErrorCode");
        FloatingVm floatingVm = new FloatingVm()
        {
            Width = 300,
            Height = 50,
            IsToast = true,
            Content = result.Value == "0" ? new VaxRunNotificationVm()
            { InfoType = InfoType.Success, Text = "VAX action plan executed successfully" } :
            new VaxRunNotificationVm() { InfoType = InfoType.Fail, Text = "VAX action plan execution failed" },
        };
        var toastView = this.ShowFloatingWindow(floatingVm, false);
        // The handler disposes the toast's content when the floating window is disposed.
        toastView.OnDispose += ToastView_OnDispose;
    }

    private void ToastView_OnDispose(FloatingVmWrapper sender)
    {
        // Detaching first keeps the wrapper from holding a handler to this view model.
        sender.OnDispose -= ToastView_OnDispose;
        if (sender.FloatingVm?.Content is IDisposable d) d.Dispose(); 
    }

    private ICommand _shutdownCommand;
    private ICommand _loadStateCommand;
    private Thread _t;
    private bool _appLoaded;
    private IEventAggregator _eventAggregator;
    private SpinnerVm _spinnerVm;
    /// <summary>
    /// Commands are created on first access and the same instance is returned afterwards.
    /// </summary>
    public ICommand ShutdownCommand => _shutdownCommand ??= new DelegateCommand(ExecuteShutdownCommand);
    public ICommand LoadStateCommand => _loadStateCommand ??= new DelegateCommand(ExecuteLoadState);

    public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> DetachViewCommand { get; private set; }
    private DelegateCommand<string> _profileMenuSelectionCommand;

    public DelegateCommand<string> ProfileMenuSelectionCommand => 
        _profileMenuSelectionCommand ??= new DelegateCommand<string>(ExecuteProfileMenuSelectionCommand);

    /// <summary>
    /// Closes the user dropdown before acting; menu names other than the three handled are ignored.
    /// </summary>
    private void ExecuteProfileMenuSelectionCommand(string menuName)
    {
        UserDropdownOpen = false;
        switch (menuName)
        {
            case "UserSettings":
                UserSettingsVm.ShowUserSettings.Execute();
                break;
            case "About":
                AboutUSVM.ShowAboutUsView.Execute();
                break;
            case "LogOut":
                LoginVm.LogOutCommand.Execute();
                break;
        }
    }

    private bool _isloggedIn;
    public bool IsLoggedIn { get => _isloggedIn; set => SetProperty(ref _isloggedIn, value); }
    private AlarmNotification _alarmNotification;

    public AlarmNotification AlarmNotification
    {
        get => _alarmNotification;
        set => SetProperty(ref _alarmNotification, value);
    }

    private void DetachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
    {
        // Item1 is the view being detached and Item2 the container it is detached into.
        _logger.Info($"{commandParameter.Item1.Title} View detached...");
        _viewManager.Detach(commandParameter.Item1, commandParameter.Item2);
    }

    /// <summary>
    /// The layout is saved before logout, and logout is requested only if the auth service reports
    /// an active session.
    /// </summary>
    private void ExecuteShutdownCommand()
    {
        ExecuteSaveState();
        if (_authService.IsLoggedIn)
        {
            _authService.Logout();
        }
        _t = new Thread(() =>
        {
            Thread.Sleep(1000);
        });
        _t.Start();
    }

    /// <summary>
    /// While the license is expired, the view layout is never saved.
    /// </summary>
    private void ExecuteSaveState()
    {
        if (!IsLicenseExpired)
        {
            _viewManager.SaveState();
        }
    }
    private bool ReturnToLastDisplay
    {
        get
        {
            // True if either local flag is set; a missing service, settings or LocalSettings gives
            // false.
            return _userSettingsService?.UserSettings?.LocalSettings?.ReturnToLastDisplay == true || _userSettingsService?.UserSettings?.LocalSettings?.LoginUIReturnToLastDisplay == true;
        }
    }
    private void ExecuteLoadState()
    {
        if (ReturnToLastDisplay)
        {
            _viewManager.LoadState();
        }
        // Set even when nothing is restored, so later logins in OnLogin will try the restore.
        _appLoaded = true;
    }
    private bool _monitorPerformance;
    public bool MonitorPerformance
    {
        get => _monitorPerformance;
        // The change callback starts a sampling loop when the new value is true; setting false
        // lets the running loop exit at its next check.
        set => SetProperty(ref _monitorPerformance, value, () =>
        {
            if (_monitorPerformance)
            {
                Task.Run(async () =>
                {
                    await StartPerfMonitoring();
                });
            }
        });
    }
    /// <summary>
    /// Reads the machine-wide total processor counter read-only, once per second, rounded to two
    /// decimals (37.4567 becomes 37.46). The first NextValue of a rate counter returns 0. Any
    /// exception ends the loop and leaves CpuPerformance at its last value.
    /// </summary>
    private async Task StartPerfMonitoring()
    {
        try
        {
            using (PerformanceCounter counter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true))
            {
                while (_monitorPerformance)
                {
                    await Task.Delay(1000);
                    double perf = Math.Round(counter.NextValue(), 2);
                    CpuPerformance = (float)perf;
                }
            }
        }
        catch (Exception e) { }
    }
    private bool _showClientMonitoringIcon;
    private bool _userDropdownOpen;
    private bool _isShowNumericIDsOnMonitors;
    private bool _appServerStatus;
    private float _cpuPerformance;

    public bool ShowClientMonitoringIcon { get => _showClientMonitoringIcon; set => SetProperty(ref _showClientMonitoringIcon, value); }
    public bool UserDropdownOpen { get => _userDropdownOpen; set => SetProperty(ref _userDropdownOpen, value); }
    public bool IsShowNumericIDsOnMonitors { get => _isShowNumericIDsOnMonitors; set => SetProperty(ref _isShowNumericIDsOnMonitors, value); }
    /// <summary>
    /// Fed by the server status notifier subscription in the constructor.
    /// </summary>
    public bool AppServerStatus { get => _appServerStatus; set => SetProperty(ref _appServerStatus, value); }
    public float CpuPerformance { get => _cpuPerformance; set => SetProperty(ref _cpuPerformance, value); }
}
