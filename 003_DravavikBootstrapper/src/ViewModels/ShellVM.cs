/*
 * Shell view model that ties login, logout, settings, license, server status and alarm streams to
 * the main window's bound state. The constructor subscribes to these streams, and the base class's
 * OnLogin and OnLogout overrides drive the session lifecycle. On login it starts the clock timer,
 * navigates to the monitoring module, may restore saved view state and begins listening for VAX
 * action plan events. On logout it undoes this: it saves view state unless the license has
 * expired, stops the timer and CPU polling, and clears alarm and license flags. The cached-server
 * list is rebuilt from user settings on the dispatcher and supports switching servers by logging
 * out and back in with stored credentials.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Prism.Commands;
using Prism.Events;
using Unity;
using Dravavik.Common.Extensions;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class ShellVm : ModuleVmBase
    {
        #region Fields

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISystemLogger _logger;
        private readonly INavigationService _navigationService;
        private readonly SpinnerVm _spinnerVm;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IVaxService _vaxService;
        private readonly IViewManager _viewManager;
        private readonly ITimeService _timeService;
        /// <summary>
        /// False until ExecuteLoadState first runs; after that, every later OnLogin restores view
        /// state itself instead of waiting for LoadStateCommand.
        /// </summary>
        private bool _appLoaded;
        private LoginVm _loginVm;

        #endregion // Fields



        #region Constructors

        public ShellVm(IDialogService dialogService,
            IViewManager viewManager,
            ILoggerFactory loggerFactory,
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IUserSettingsService userSettingsService,
            INotificationService notificationService,
            ILicenseService licenseService,
            IVaxService vaxService,
            IServerStatusNotifier serverStatusNotifier,
            LoginVm loginVm, ITimeService timeService)
        {
            _loginVm = loginVm;
            _timeService = timeService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            DetachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(DetachView);
            _viewManager = viewManager;
            _navigationService = navigationService;
            _userSettingsService = userSettingsService;
            _notificationService = notificationService;
            _logger = loggerFactory.GetSystemLogger(ModuleName);
            _vaxService = vaxService;

            // The latest alarm event replaces the previous one; OnLogout clears it back to null.
            _eventAggregator.GetEvent<AlarmTriggerEvent>().Subscribe((v) =>
            {
                AlarmNotification = v;
            });

            // Seeds the clock with local time; RunTimer replaces it with the time service's value
            // once per second after login.
            CurrentDateTime = DateTime.Now;
            this.Init();

            SubscribeUserSettingChanges();

            // Only true login statuses pass the filter, and Zip pairs each one with the settings
            // emission in the same position. In each pair the status is therefore true, and the
            // icon setting alone decides whether CPU monitoring starts.
            _authService.LoginStatusStream.Where(v => v)
                .Zip(_userSettingsService.UserSettingsStream, (l, u) => (l, u))
                .Subscribe(v =>
                {
                    var (status, settings) = v;
                    MonitorPerformance = status && (settings?.LocalSettings?.ShowClientMonitoringIcon ?? false);
                });

            _authService.LoginStatusStream.Subscribe(v =>
            {
            });

            serverStatusNotifier.ServerStatus.Subscribe(v =>
            {
                AppServerStatus = v;
            });

            // Null license values are dropped, so a null never clears the expired flag; only
            // OnLogout resets it to false.
            licenseService.LicenseStream.Where(v => v != null).Subscribe(v => { IsLicenseExpired = v.Value; });
            // One spinner instance is reused for every logout; OnLogout hides it again.
            _spinnerVm = new SpinnerVm() { CaptionKey = "logging_off" };
            eventAggregator.GetEvent<PreLogoutEvent>().Subscribe(() =>
            {
                // NaN width and height let WPF size the dialog automatically, and together with
                // Stretch and zero margin the opaque spinner covers the whole shell while logging
                // off.
                var dialog = new DialogVm()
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

                // IsLoggedIn is cleared on a thread-pool thread after the dialog is shown.
                Task.Run(() => IsLoggedIn = false);
            });
            _loginVm = loginVm;
        }

        #endregion // Constructors



        #region Dependencies

        /// <summary>
        /// These properties are filled by Unity property injection after construction, so they are
        /// not yet set while the constructor runs. The LoginVm property and the constructor's
        /// _loginVm field are separate references: highlighting and the log-out menu use the
        /// property, while server switching uses the field.
        /// </summary>
        [Dependency] public AboutUSVm AboutUSVM { get; set; }

        [Dependency] public DownloadResourceVm DownloadResourceVm { get; set; }

        [Dependency] public LoginVm LoginVm { get; set; }

        [Dependency] public UserSettingsVm UserSettingsVm { get; set; }

        #endregion



        #region Public Properties

        #region AlarmNotification

        private AlarmNotification _alarmNotification;

        public AlarmNotification AlarmNotification
        {
            get { return _alarmNotification; }
            set { SetProperty(ref _alarmNotification, value); }
        }

        #endregion // AlarmNotification

        #region AppServerStatus

        private bool _appServerStatus;

        public bool AppServerStatus
        {
            get { return _appServerStatus; }
            set { SetProperty(ref _appServerStatus, value); }
        }

        #endregion // AppServerStatus

        #region CachedServers

        /// <summary>
        /// Bindings keep this instance; LoadCachedServers replaces its contents in place rather
        /// than assigning a new collection.
        /// </summary>
        private ObservableCollection<CachedServerItemVm> _cachedServers = new ObservableCollection<CachedServerItemVm>();

        public ObservableCollection<CachedServerItemVm> CachedServers
        {
            get { return _cachedServers; }
            set { SetProperty(ref _cachedServers, value); }
        }

        #endregion // CachedServers

        #region CpuPerformance

        private float _cpuPerformance;

        public float CpuPerformance
        {
            get { return _cpuPerformance; }
            set { SetProperty(ref _cpuPerformance, value); }
        }

        #endregion // CpuPerformance

        #region CurrentDateTime

        private DateTime _currentDateTime;

        public DateTime CurrentDateTime
        {
            get { return _currentDateTime; }
            set { SetProperty(ref _currentDateTime, value); }
        }

        #endregion // CurrentDateTime

        #region DetachViewCommand
        public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> DetachViewCommand { get; private set; }
        #endregion // DetachViewCommand

        #region IsLoggedIn

        private bool _isLoggedIn;

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set { SetProperty(ref _isLoggedIn, value); }
        }

        #endregion // IsLoggedIn

        #region IsShowNumericIDsOnMonitors

        private bool _isShowNumericIDsOnMonitors;

        public bool IsShowNumericIDsOnMonitors
        {
            get { return _isShowNumericIDsOnMonitors; }
            set { SetProperty(ref _isShowNumericIDsOnMonitors, value); }
        }

        #endregion // IsShowNumericIDsOnMonitors

        #region LoadStateCommand

        private ICommand _loadStateCommand;

        public ICommand LoadStateCommand
        {
            // Lazily created on first access, so the view always binds to the same command
            // instance.
            get { return _loadStateCommand ?? (_loadStateCommand = new DelegateCommand(ExecuteLoadState)); }
        }

        #endregion // LoadStateCommand

        #region MonitorPerformance

        private bool _monitorPerformance;

        public bool MonitorPerformance
        {
            get { return _monitorPerformance; }
            set
            {
                // The callback starts the polling loop only when the flag becomes true. The loop
                // rereads _monitorPerformance each second, so setting the flag to false ends it
                // after the current delay.
                SetProperty(ref _monitorPerformance, value, () =>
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
        }

        #endregion // MonitorPerformance

        #region ProfileMenuSelectionCommand

        private DelegateCommand<string> _profileMenuSelectionCommand;

        public DelegateCommand<string> ProfileMenuSelectionCommand
        {
            get
            {
                return _profileMenuSelectionCommand ??
                       (_profileMenuSelectionCommand =
                           new DelegateCommand<string>(ExecuteProfileMenuSelectionCommand));
            }
        }

        #endregion // ProfileMenuSelectionCommand

        #region ShowClientMonitoringIcon

        private bool _showClientMonitoringIcon;

        public bool ShowClientMonitoringIcon
        {
            get { return _showClientMonitoringIcon; }
            set { SetProperty(ref _showClientMonitoringIcon, value); }
        }

        #endregion // ShowClientMonitoringIcon

        #region ShutdownCommand

        private ICommand _shutdownCommand;

        public ICommand ShutdownCommand
        {
            get { return _shutdownCommand ?? (_shutdownCommand = new DelegateCommand(ExecuteShutdownCommand)); }
        }

        #endregion // ShutdownCommand

        #region ServerSwitchCommand

        private DelegateCommand<CachedServerItemVm> _serverSwitchCommand;
        public DelegateCommand<CachedServerItemVm> ServerSwitchCommand
        {
            get { return _serverSwitchCommand ?? (_serverSwitchCommand = new DelegateCommand<CachedServerItemVm>(ExecuteServerSwitchCommand)); }
        }
        #endregion // ServerSwitchCommand

        #region UserDropdownOpen

        private bool _userDropdownOpen;

        public bool UserDropdownOpen
        {
            get { return _userDropdownOpen; }
            set { SetProperty(ref _userDropdownOpen, value); }
        }

        #endregion // UserDropdownOpen

        #endregion // Public Properties



        #region Private Properties

        private Thread _shutdownThread = null;
        private IDisposable _timerSubscription;
        private IDisposable _vaxNotifSubscription;

        /// <summary>
        /// Auto-login sessions read ReturnToLastDisplay, and UI logins read
        /// LoginUIReturnToLastDisplay. A missing service or missing settings yields false, so no
        /// state is restored.
        /// </summary>
        private bool ReturnToLastDisplay
        {
            get
            {
                return GlobalState.IsSystemAutoLogin ?
                    _userSettingsService?.UserSettings?.LocalSettings.ReturnToLastDisplay ?? false :
                    _userSettingsService?.UserSettings?.LocalSettings.LoginUIReturnToLastDisplay ?? false;
            }
        }

        #endregion // Private Properties



        #region Methods

        /// <summary>
        /// Runs on the UI dispatcher, as queued by SubscribeUserSettingChanges, because it mutates
        /// a bound collection.
        /// </summary>
        private void LoadCachedServers(List<CachedServer> cachedItems)
        {
            // Old items are disposed before the clear so none remain undisposed once they leave
            // the list.
            foreach (var cachedServer in CachedServers)
            {
                cachedServer.Dispose();
            }

            CachedServers.Clear();
            var cached = cachedItems.Select(v =>
            {
                var c = new CachedServerItemVm();
                c.LoadModel(v);
                return c;
            }).ToList();

            // Highlight the logged in server
            cached.ForEach(v =>
            { v.IsSelected = string.Equals(v.ServerName, LoginVm.ServerName, StringComparison.OrdinalIgnoreCase) 
                && string.Equals(v.Username, LoginVm.UserName, StringComparison.OrdinalIgnoreCase); });

            CachedServers.AddRange(cached);
        }

        /// <summary>
        /// Order matters here: the flag and base handling come first, then the clock, navigation to
        /// the monitoring view, view-manager login, optional state restore and finally VAX event
        /// listening.
        /// </summary>
        protected override void OnLogin()
        {
            IsLoggedIn = true;
            base.OnLogin();

            RunTimer();

            _navigationService.Navigate(Modules.MonitoringModule, null, RegionNames.MainView);
            _viewManager.OnLogin();

            if (_appLoaded)
            {
                ExecuteLoadState();
            }

            SubscribeVaxEvents();
        }

        private void RunTimer()
        {
            // The subscription is kept so OnLogout can dispose it; without that the clock would
            // keep ticking between sessions.
            _timerSubscription = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                CurrentDateTime = _timeService.GetCurrentTime();
            });
        }

        protected override void OnLogout()
        {
            // Stops VAX toasts before the view manager logs out, so no toast opens during
            // teardown.
            _vaxNotifSubscription?.Dispose();
            _vaxNotifSubscription = null;
            _notificationService.ResetEvent(EventType.VAXActionPlanState);
            _spinnerVm.HideProgressSpinner();
            base.OnLogout();

            _viewManager.OnLogout();
            // Runs while IsLicenseExpired still holds the session's value, because the flag is
            // reset only at the end of this method.
            ExecuteSaveState();
            _timerSubscription?.Dispose();
            _timerSubscription = null;
            _dialogService.HideDialog(null);
            _dialogService.HideDialog(null);
            // Setting this false ends the CPU polling loop started by the setter.
            MonitorPerformance = false;
            AlarmNotification = null;
            IsLicenseExpired = false;
        }

        private void DetachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
        {
            _logger.Info($"{commandParameter.Item1.Title} View detached...");
            _viewManager.Detach(commandParameter.Item1, commandParameter.Item2);
        }

        private void ExecuteLoadState()
        {
            // The first run marks the app as loaded even when no state is restored, so OnLogin
            // handles restoration from then on.
            if (ReturnToLastDisplay)
            {
                _viewManager.LoadState();
            }

            _appLoaded = true;
        }

        private void ExecuteProfileMenuSelectionCommand(string menuName)
        {
            UserDropdownOpen = false;
            // Unknown menu names fall through with no action, but the dropdown is closed in every
            // case.
            switch (menuName)
            {
                case "UserSettings":
                {
                    UserSettingsVm.ShowUserSettings.Execute();
                    break;
                }
                case "About":
                {
                    AboutUSVM.ShowAboutUsView.Execute();
                    break;
                }
                case "LogOut":
                {
                    LoginVm.LogOutCommand.Execute();
                    break;
                }
            }
        }

        private void ExecuteSaveState()
        {
            // When the license has expired, saving is skipped and any previously saved view state
            // is left as it was.
            if (IsLicenseExpired)
            {
                return;
            }
            _viewManager.SaveState();
        }

        private async void ExecuteServerSwitchCommand(CachedServerItemVm cachedServer)
        {
            try
            {
                UserDropdownOpen = false;

                // The logout type is set before Logout so handlers of that logout see a server
                // switch rather than a user logout.
                _authService.LogoutType = SystemLogoutType.SwitchServer;
                await _authService.Logout();

                // Credentials are copied only after logout has completed, so the new login uses
                // the selected cached entry.
                _loginVm.UserName = cachedServer.Username;
                _loginVm.Password = cachedServer.Password;
                _loginVm.ServerName = cachedServer.ServerName;

                foreach (var server in CachedServers)
                {
                    // Selection is by reference: only the clicked item is marked, even if another
                    // entry has the same name.
                    server.IsSelected = server == cachedServer;
                }
                _loginVm.LoginCommand.Execute();
            }
            catch (Exception)
            {

            }
        }

        private void ExecuteShutdownCommand()
        {
            // State is saved before logout, while the session still exists.
            ExecuteSaveState();

            if (_authService.IsLoggedIn)
            {
                _authService.Logout();
            }

            // The thread only sleeps for one second after it is started.
            _shutdownThread = new Thread(() =>
            {
                Thread.Sleep(1000);
            });
            _shutdownThread.Start();
        }

        private void ShowVaxToastNotification(SystemEvent v)
        {
            // An ErrorCode of "0" yields the success toast; any other value, such as "5", yields
            // the failure toast.
            var errorCode = v.GetKeyValue("ErrorCode");

            var vm = new FloatingVm()
            {
                Width = 300,
                Height = 50,
                IsToast = true,
                Content = !("0".Equals(errorCode.Value)) ? new ToastNotificationVm()
                {
                    InfoType = InfoType.Failed,
                    Text = "VAX action plan execution failed.."
                } : new ToastNotificationVm()
                {
                    InfoType = InfoType.Success,
                    Text = "VAX action plan executed successfully !!"
                }
            };

            var floatingVm = ShowFloatingWindow(vm, false);
            // The handler disposes the toast content when the floating window is disposed.
            floatingVm.OnDispose += ToastView_OnDispose;
        }

        private async Task StartPerfMonitoring()
        {
            try
            {
                // The counter is opened read-only for total processor time across all cores.
                // Because the first NextValue sample of a rate counter is usually 0, the first
                // reading after enabling is typically 0.
                using (PerformanceCounter counter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true))
                {
                    while (_monitorPerformance)
                    {
                        await Task.Delay(1000);
                        var nextValue = counter.NextValue();
                        // Rounded to two decimals before display; for example 37.4567 becomes
                        // 37.46.
                        var value = Math.Round(nextValue, 2);
                        CpuPerformance = (float)value;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void SubscribeUserSettingChanges()
        {
            _userSettingsService.UserSettingsStream.Subscribe((s) =>
            {
                // Settings without LocalSettings are ignored, and the current values stay in
                // place.
                if (s?.LocalSettings != null)
                {
                    ShowClientMonitoringIcon = s.LocalSettings.ShowClientMonitoringIcon;
                    IsShowNumericIDsOnMonitors = s.LocalSettings.IsShowNumericIDsOnMonitors;
                    // A null cached-server list leaves the current entries unchanged, while an
                    // empty list clears them.
                    if (s.LocalSettings.CachedServers != null)
                    {
                        Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            LoadCachedServers(s.LocalSettings.CachedServers);
                        });
                    }
                }
            });
        }

        private void SubscribeVaxEvents()
        {
            // The subscription is stored so OnLogout can dispose it. Events are delayed by 500 ms
            // and then shown only when the VAX service accepts their SourceId.
            _vaxNotifSubscription = _notificationService.Subscribe(EventType.VAXActionPlanState, true)
                .Delay(TimeSpan.FromMilliseconds(500))
                .Where(v => _vaxService.ValidateRequest(v.SourceId))
                .Subscribe(ShowVaxToastNotification);
        }

        private void ToastView_OnDispose(FloatingVmWrapper sender)
        {
            // The handler unsubscribes itself first, so each toast triggers disposal of its
            // content only once.
            sender.OnDispose -= ToastView_OnDispose;

            (sender.FloatingVm?.Content as IDisposable)?.Dispose();
        }

        #endregion // Methods
    }
}
