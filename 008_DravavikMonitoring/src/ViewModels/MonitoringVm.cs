/*
 * View model for one monitoring view, which can be the main window or a detached window. Almost
 * all display work is handed to the TabVm it resolves; this class connects that TabVm to PLC
 * command streams, VMDC message and monitor streams, socket status, license and authorization
 * changes, and the pre-logout event. The first instance whose ExecuteLoadState runs becomes
 * master, because the restore flag is static and shared. The master keeps its state under
 * "MonitoringMainState" in the cache service. Detached instances keep theirs as ModuleState
 * entries through the view manager. The expected order is: the constructor wires the streams,
 * LoadStateCommand runs ExecuteOnLoad, and only then are the monitor number and server
 * registration set up.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Navigation.Regions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.VMDC;
using CommandType = Dravavik.Common.Models.VMDC.CommandType;
using Dravavik.Common.Persistence;
using Dravavik.Common.Services;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Helpers;
using Dravavik.Monitoring.Persistence;

namespace Dravavik.Monitoring.ViewModels
{
    /// <summary>
    /// Master and detached views use this same class, and the role is decided at runtime. Many
    /// members check MasterVm to decide whether state goes to the cache directly or through the
    /// view manager.
    /// </summary>
    internal class MonitoringVm : ModuleVmBase, INavigationAware, IRegionAware, IPersistenceAware<MonitoringVmState>, IPLCCommandHandler, IMonitorView
    {
        #region Properties

        #region Private Properties
        /// <summary>
        /// Holds the socket-status subscription and the throttled state-save subscription. It is
        /// disposed only when a non-master view is disposed.
        /// </summary>
        private CompositeDisposable _compositeDisposable = new CompositeDisposable();
        /// <summary>
        /// Set when the socket reports false. It is cleared only after VMDC state has been
        /// announced again on reconnect, and that happens only while TabVm is registered on the
        /// server.
        /// </summary>
        private bool _isWebSocketDown = false;
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom. On reconnect it chooses between a TabVm
        /// re-announce and an Idle notification.
        /// </summary>
        private bool _isActive = false;

        /// <summary>
        /// Returns null when no TabVm exists. Otherwise TabVm builds the request, passing whether
        /// this view is master.
        /// </summary>
        public MonitorInfoRequest GetMonitorInfo(string layoutId)
        {
            return TabVm?.GetMonitorInfo(layoutId, MasterVm);
        }

        public bool IsAlarmView
        {
            // False when TabVm or its response is missing, and false when IsEnable is null or
            // false.
            get { return TabVm?.MonitorInfoResponse?.IsEnable == true; }
        }

        private ISystemLogger _logger;
        private IAuditLogger _auditLogger;
        private readonly ICacheService _cacheService;
        private readonly IViewManager _viewManager;

        /// <summary>
        /// Holds the license-stream subscription from the constructor. It is released in Dispose.
        /// </summary>
        private IDisposable _subscription;

        /// <summary>
        /// One-shot wait for an authorization update, created only on the master restore path.
        /// Logout disposes it and clears it to null.
        /// </summary>
        private IDisposable _authzSubscription;
        /// <summary>
        /// SpecificMonitorStream subscription. SubscribeMonitorUpdates creates it only while it is
        /// null, so it is never subscribed twice.
        /// </summary>
        private IDisposable _vmdcSubscription;
        private IDisposable _vmdcCommandsSubscription;

        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Token for the PreLogoutEvent subscription. HandlePreLogoutEvent disposes it for
        /// non-master views only.
        /// </summary>
        private readonly SubscriptionToken _subscriptionToken;

        private readonly IUserSettingsService _userSettingsService;

        private readonly INotificationService _notificationService;

        /// <summary>
        /// Set by ExecuteOnLoad. ChangePlayerState does nothing until it is set.
        /// </summary>
        private bool _bootLoadingDone = false;

        private readonly IPLCCommandSource _plcCommandSource;

        private IGenericService _genericService;

        private VmdcContext _vmdcContext;

        private readonly IVmdcMonitoringService _vmdcMonitoringService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Static, so it is shared by every instance. The first ExecuteLoadState sets it and makes
        /// its instance master, and every later instance takes the detached branch. Logout on the
        /// master resets it. The throttled save also waits for it.
        /// </summary>
        private static bool _stateRestored = false;
        /// <summary>
        /// Makes sure NotifyVmdcDisconnect sends at most one Disconnected message between logins.
        /// Logout resets it.
        /// </summary>
        private bool _disconnectNotified = false;
        /// <summary>
        /// Set by NotifyVmdcState(). It is passed once to RegisterMonitorOnServer on the detached
        /// load path and then cleared.
        /// </summary>
        private bool _vmdcBroadcastRequested = false;
        private Guid _viewId = Guid.NewGuid();
        /// <summary>
        /// State saved by LoadState(state, true). The detached branch of ExecuteLoadState reads it
        /// once and then sets it back to null.
        /// </summary>
        private MonitoringVmState _monitoringVmState;
        /// <summary>
        /// True while LoadState runs, which keeps the throttled save subscription from saving
        /// half-loaded state.
        /// </summary>
        private bool _isStateLoading;

        #endregion

        #region Public Properties
        private bool _masterVm;
        private bool _allowExport;
        private MonitoringResourceVm _monitoringResourceVm;
        private ICommand _closingViewCommand;
        private bool _isDisposing;
        private ICommand _loadStateCommand;
        private DelegateCommand<bool?> _minimizeViewCommand;
        
        public Guid ViewId 
        { 
            get => _viewId;
            set => SetProperty(ref _viewId, value); 
        }
        
        public bool MasterVm
        {
            get => _masterVm;
            set => SetProperty(ref _masterVm, value);
        }

        public bool AllowExport
        {
            get => _allowExport;
            set => SetProperty(ref _allowExport, value);
        }
        
        /// <summary>
        /// Resolved in ConfigureTabVm and set to null in Dispose, so most callers reach it through
        /// null-conditional access.
        /// </summary>
        public TabVm TabVm { get; set; }

        public bool ShowResources { get; set; } = true;

        public MonitoringResourceVm MonitoringResourceVm
        {
            get => _monitoringResourceVm;
            set => SetProperty(ref _monitoringResourceVm, value);
        }

        public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> DetachViewCommand { get; private set; }

        /// <summary>
        /// The command is created on first read and reused after that.
        /// </summary>
        public ICommand ClosingViewCommand => _closingViewCommand ?? (_closingViewCommand = new DelegateCommand<string>(ExecuteClosingViewCommand));        
        
        /// <summary>
        /// Acts only for a logged-in, non-master view with a null parameter. Any non-null string
        /// skips both the disconnect notification and disposal, so the view closes without either.
        /// </summary>
        private void ExecuteClosingViewCommand(string preserveState)
        {
            if (_authService.IsLoggedIn && !MasterVm && preserveState == null)
            {
                var moduleState = new ModuleState()
                {
                    MonitoringVmState = GetState(),
                    LayoutInfo = _viewManager.GetLayoutInfo(this)
                };
                
                NotifyVmdcDisconnect(moduleState);

                Dispose();
            }
        }
        
        /// <summary>
        /// The guard flag is set before the message is sent, so a second call, such as close
        /// followed by pre-logout, returns at once. SubscriberId is taken from the response Id.
        /// </summary>
        private void NotifyVmdcDisconnect(ModuleState moduleState)
        {
            if (_disconnectNotified) return;
            if (TabVm?.MonitorInfoResponse == null) return;

            _disconnectNotified = true;

            var monitorInfoResponse = TabVm.MonitorInfoResponse;
            monitorInfoResponse.VmdcExtraData ??= new VmdcMonitorExtraData();
            monitorInfoResponse.VmdcExtraData.SubscriberId = TabVm.MonitorInfoResponse?.Id;
            // Keeps the creation time from any existing window state and uses the current time
            // only when there is none. Repeated windows for one monitor therefore keep their first
            // CreatedOn.
            var createdOn = MonitorInfoResponse?.VmdcExtraData?.GetWindowState()?.CreatedOn ?? DateTime.Now;
            monitorInfoResponse.VmdcExtraData.WindowState = new VmdcWindowState()
            {
                ApplicationStateSnapshot = "dummy",
                IsMainMonitor = MasterVm,
                CreatedOn = createdOn
            };

            _vmdcMonitoringService.NotifyVmdcState(VmdcState.Disconnected, monitorInfoResponse);
        }

        /// <summary>
        /// Bound to ExecuteOnLoad. This is the entry point that starts state restore for every
        /// view.
        /// </summary>
        public ICommand LoadStateCommand =>
            _loadStateCommand ?? (_loadStateCommand = new DelegateCommand(ExecuteOnLoad));

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// The order of calls matters. ConfigureAuditLogger must come before the first _logger
        /// call, because that is where _logger is assigned. PLC streams are wired before
        /// ConfigureTabVm, so commands that arrive in between reach HandlePlcCommand with a null
        /// TabVm and are ignored.
        /// </summary>
        public MonitoringVm([Dependency("MonitoringViewManager")] IViewManager viewManager, ICacheService cacheService, 
            IGenericService genericService, IEventAggregator eventAggregator, IUserSettingsService userSettingsService,
            INotificationService notificationService, IPLCCommandSource plcCommandSource, ILicenseService licenseService, 
            IVmdcMonitoringService vmdcMonitoringService, 
            IStateService stateService, INavigationService navigationService)
        {
            _viewId = Guid.NewGuid();
            _plcCommandSource = plcCommandSource;
            _userSettingsService = userSettingsService;
            _notificationService = notificationService;
            _eventAggregator = eventAggregator;
            _viewManager = viewManager;
            _cacheService = cacheService;
            _genericService = genericService;
            _vmdcMonitoringService = vmdcMonitoringService;
            _navigationService = navigationService;
            Id = Guid.NewGuid();
            Tag = Guid.NewGuid();
            // The same RunContext object is handed to TabVm in ConfigureTabVm, so both read and
            // write one state service.
            RunContext = new MonitoringRunContext() { StateService = stateService };

            DetachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(DetachView);
            
            ConfigureAuditLogger();

            _logger.Info($"MonitoringVm View created...");

            Init();

            // The authorization subscription is not stored. It stays alive for the life of the
            // stream.
            GetAuthZStream().Subscribe(ValidateAuthZ);

            ConfigurePlc();

            GetAppServerStatus().Subscribe(NotifyAppServerStatus);

            // Null values are filtered out. Each remaining value is delayed two seconds and moved
            // to the UI thread before it is cast to bool.
            _subscription = licenseService.LicenseStream.Where(v => v != null).Delay(TimeSpan.FromSeconds(2)).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(v => OnLicenseExpiryChange((bool)v));

            ConfigureTabVm();

            // Every instance gets the pre-logout event. HandlePreLogoutEvent then branches on
            // MasterVm.
            _subscriptionToken = _eventAggregator.GetEvent<PreLogoutEvent>().Subscribe(HandlePreLogoutEvent);

            HandleWebsocketStatus();

            // Debounced state persistence for rapid state changes
            if (stateService is StateService ss)
            {
                // Saves are throttled only when the service is the concrete StateService. Requests
                // are dropped while loading and before any instance has restored state. Throttle
                // emits only after 300 ms of quiet, so five requests 100 ms apart give one
                // PreserveState call 300 ms after the last.
                _compositeDisposable.Add(
                    ss.RequestStream
                        .Where(_ => !_isStateLoading && _stateRestored)
                        .Throttle(TimeSpan.FromMilliseconds(300))
                        .Subscribe(_ => PreserveState())
                );
            }
        }

        /// <summary>
        /// A null status is ignored and false marks the socket as down. A true after a down period
        /// re-announces state only if TabVm is registered. Otherwise the down flag stays set, and
        /// the next true tries again.
        /// </summary>
        private void HandleWebsocketStatus()
        {
            _compositeDisposable.Add(_notificationService.SocketConnectionStatus.Subscribe(v =>
            {
                if (v == null)
                    return;

                if (v == true)
                {
                    if (_isWebSocketDown)
                    {
                        if (TabVm?.IsRegisteredOnServer == true)
                        {
                            // An active view sends its own state through TabVm. An inactive view
                            // reports Idle so the server does not treat it as shown.
                            if (_isActive)
                                TabVm.NotifyVmdcState(false);
                            else
                                _vmdcMonitoringService.NotifyVmdcState(VmdcState.Idle, TabVm.MonitorInfoResponse);
                            _isWebSocketDown = false;
                        }
                    }
                }
                else
                    _isWebSocketDown = true;
            }));
        }

        private void ConfigureTabVm()
        {
            // A new TabVm comes from the container for each view and shares this view's Tag and
            // RunContext.
            var tabVm = ContainerLocator.Container.Resolve<TabVm>();
            TabVm = tabVm;
            TabVm.Tag = Tag;
            TabVm.RunContext = RunContext;
            
            // Keeps a message when one of three cases holds. First, a Broadcast with no payload or
            // with a payload Id equal to this monitor's Id. Second, a Direct message with a blank
            // Id or a matching Id. Third, any Broadcast Undo, whatever its Id. For example, a
            // Direct message for Id "A" is dropped by the view whose monitor Id is "B".
            _vmdcCommandsSubscription = _vmdcMonitoringService.VmdcMessageStream.Where(v => v != null && ((v.CommandType == CommandType.Broadcast &&
                                                                                                          (v.VmdcPayload == null || ((VmdcContext)v.VmdcPayload).Id == TabVm?.MonitorInfoResponse?.Id)) ||
                                                                                                         (v.CommandType == CommandType.Direct && (string.IsNullOrWhiteSpace(((VmdcContext)v.VmdcPayload)?.Id) ||
                                                                                                          ((VmdcContext)v.VmdcPayload).Id == TabVm?.MonitorInfoResponse?.Id))
                                                                                                          || (v.CommandType == CommandType.Broadcast && v.VmdcCommand == VmdcCommands.Undo))
                                                                                                          ).Subscribe(HandleVmdcCommands);
            
        }

        /// <summary>
        /// Only the view id is set, as DetachedViewId, along with a GridId of -1. All other fields
        /// keep their defaults.
        /// </summary>
        private MonitorInfoResponse GetDummyMonitoringInfoResponse()
        {
            // This is required for MonitoringVm.GetState(), state will be restored when it joins TabVm
            return new MonitorInfoResponse() { GridId = -1, DetachedViewId = _viewId.ToString() };
        }

        private void HandleVmdcCommands(VmdcMessage vmdcMessage)
        {
            // Only the master reopens closed monitors, so an Undo seen by a detached view does
            // nothing. All other commands go to TabVm.
            if (vmdcMessage.VmdcCommand == VmdcCommands.Undo)
            {
                if (MasterVm)
                {
                    ReloadClosedMonitor(vmdcMessage);
                }
            }
            else
            {
                TabVm?.HandleVmdcCommands(vmdcMessage);
            }
        }

        /// <summary>
        /// Only records the request. The broadcast happens later, at server registration in
        /// ExecuteLoadState.
        /// </summary>
        public void NotifyVmdcState()
        {
            _vmdcBroadcastRequested = true;
        }

        private void ReloadClosedMonitor(VmdcMessage vmdcMessage)
        {
            // The payload is read as VmdcUndoPayload and then as VmdcContext to get the target Id.
            // If either step gives null, GetUndoState returns null and nothing is reopened.
            var payload = vmdcMessage.VmdcPayload as VmdcUndoPayload;
            var targetMonitorId = (payload as VmdcContext)?.Id;

            var undoState = GetUndoState(targetMonitorId);

            if (undoState != null)
            {
                // The view manager is called on the UI dispatcher, because rebuilding a window
                // from state is UI work.
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    _viewManager.ProcessState(undoState.MonitoringVmState, undoState.LayoutInfo);
                });
            }
        }
        
        /// <summary>
        /// Searches in three steps. First the cached "MonitoringState" list, matched by monitor Id
        /// without case. Then the cached main state, if its Id matches, paired with the shell's
        /// layout. Finally a default window 950 by 750 at (300, 200) carrying only the Id. It
        /// returns null only for a blank Id.
        /// </summary>
        private ModuleState GetUndoState(string targetMonitorId)
        {
            if (string.IsNullOrWhiteSpace(targetMonitorId))
            {
                return null;
            }
            
            var monitoringStates = _cacheService.GetState<List<ModuleState>>("MonitoringState", true) ?? new List<ModuleState>();

            var modSt = monitoringStates.FirstOrDefault(v => targetMonitorId.EqualsIgnoreCase(v.MonitoringVmState.MonitorInfoResponse?.Id));

            if (modSt == null)
            {
                var state = _cacheService.GetState<MonitoringVmState>("MonitoringMainState", true);

                if (state != null && targetMonitorId.EqualsIgnoreCase(state.MonitorInfoResponse?.Id))
                {
                    var shellState = _cacheService.GetState<ShellVmState>("ShellVmState", true);
                    modSt = new ModuleState()
                    {
                        MonitoringVmState = state,
                        LayoutInfo = shellState?.LayoutInfo
                    };
                }
            }

            var moduleState = modSt ?? new ModuleState()
            {
                MonitoringVmState = new MonitoringVmState()
                {
                    MonitorInfoResponse = new MonitorInfoResponse() { Id = targetMonitorId }
                },
                LayoutInfo = new LayoutInfo()
                {
                    WinState = WinState.Maximized,
                    Height = 750,
                    Width = 950,
                    IsMaximized = false,
                    Screen = new Point(300, 200)
                }
            };

            return moduleState;
        }
        
        /// <summary>
        /// Visibility is the inverse of expiry. On expiry the master stays alive, tells TabVm and
        /// moves the main region to the config module, while a detached view disposes itself. A
        /// non-expired value only updates the two flags.
        /// </summary>
        protected void OnLicenseExpiryChange(bool b)
        {
            IsLicenseExpired = b;
            IsVisible = !IsLicenseExpired;

            if (IsLicenseExpired)
            {
                if (MasterVm)
                {
                    TabVm.OnLicenseExpired();
                    _navigationService.Navigate(Modules.ConfigModule, null, RegionNames.MainView);
                }
                else
                {
                    Dispose();
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// The stream value is ignored. The export permission is read again from the authorization
        /// service on every update.
        /// </summary>
        private void ValidateAuthZ(bool state)
        {
            AllowExport = _authZService.AllowMediaExport;           
        }
        
        /// <summary>
        /// The view is enabled exactly while the application server status is true.
        /// </summary>
        private void NotifyAppServerStatus(bool state)
        {
            IsEnabled = state;
        }

        /// <summary>
        /// Registers the audit categories this module logs under. "Monitoring" is the one
        /// ExecuteTabClickedCommand writes to.
        /// </summary>
        private void ConfigureAuditLogger()
        {
            _logger = _loggerFactory.GetSystemLogger(ModuleName);
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.MonitoringLogger);
            _auditLogger.Register("Monitoring");
            _auditLogger.Register("MonitoringExportedMedia");
            _auditLogger.Register("MonitoringPaneMap");
            _auditLogger.Register("MonitoringSync");
            _auditLogger.Register("MonitoringDrag_Drop");
            _auditLogger.Register("MonitoringFullScreen");
            _auditLogger.Register("MonitoringLayout");

        }

        /// <summary>
        /// Subscribes one stream per PLC command type, StopPTZ with 900 and all others with 200.
        /// Every stream passes through the same per-monitor check before reaching TabVm. None of
        /// these subscriptions are stored.
        /// </summary>
        private void ConfigurePlc()
        {
            _plcCommandSource.GetCommandStream<StopPTZCommand>(900).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
            _plcCommandSource.GetCommandStream<StartStopCameraCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
            _plcCommandSource.GetCommandStream<SelectLayoutCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
            _plcCommandSource.GetCommandStream<StopMonitorCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
            _plcCommandSource.GetCommandStream<ClearMonitorCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
            _plcCommandSource.GetCommandStream<MovePTZCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
            _plcCommandSource.GetCommandStream<PausePlayCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand); ;
            _plcCommandSource.GetCommandStream<ChangeSpeedCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand); ;
            _plcCommandSource.GetCommandStream<QuickPlaybackCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand); ;
            _plcCommandSource.GetCommandStream<PlaySingleFrameCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand); ;
            _plcCommandSource.GetCommandStream<SelectLayoutItemCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand); ;
            _plcCommandSource.GetCommandStream<GotoPresetCommand>(200).Where(v => IsPlcOperationAllowed(v.MonitorNumber)).Subscribe(HandlePlcCommand);
        }

        /// <summary>
        /// Both conditions must hold. A command for monitor 3 is handled only by the view whose
        /// MonitorId is 3, and only if the authorization service allows monitor 3.
        /// </summary>
        private bool IsPlcOperationAllowed(int monitorId)
        {
            return monitorId == MonitorId && _authZService.AllowControlledMonitors(monitorId);
        }

        public void HandlePlcCommand(BaseCommand command)
        {
            TabVm?.HandlePlcCommand(command);
        }

        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Both delayed tasks run on the thread pool. After 300 ms, a master that has not restored
        /// yet, such as after a previous logout reset the static flag, runs ExecuteLoadState on the
        /// dispatcher. After 500 ms the tab click is audited.
        /// </summary>
        protected override void OnLogin()
        {
            // Cleared first, so PreserveExcludedState and its delayed save work again after a new
            // login.
            _preLogoutInProgress = false;
            base.OnLogin();
            IsVisible = !IsLicenseExpired;
            
            Task.Run(async () =>
            {
                await Task.Delay(500);
                ExecuteTabClickedCommand();
            });

            Task.Run(async () =>
            {
                await Task.Delay(300);
                if (MasterVm && !_stateRestored)
                {
                    if (Application.Current?.Dispatcher != null)
                    {
                        await Application.Current.Dispatcher.BeginInvoke(new System.Action(ExecuteLoadState));
                    }
                }

            });

            RaisePropertyChanged("IsLoggedOut");
        }

        protected override void OnLogout()
        {
            // DisposeOnLogout chooses between tearing the view down fully and only resetting it,
            // so it can be reused at the next login.
            base.OnLogout();

            if (DisposeOnLogout)
            {
                Dispose();
            }
            else
            {
                Logout();
            }

            RaisePropertyChanged("IsLoggedOut");
        }

        /// <summary>
        /// This is async void, so only cancellation exceptions are caught here. Any other failure
        /// from the audit log is not handled in this method.
        /// </summary>
        protected override async void ExecuteTabClickedCommand()
        {
            try
            {
                if (MasterVm)
                {
                    GlobalState.SelectedMasterModule = Modules.MonitoringModule;
                }
                await _auditLogger.Log("Monitoring", "Monitoring", "Click", "Clicked to: monitoring");
            }
            catch (TaskCanceledException)
            {
                //No need to log anything
            }
            catch (OperationCanceledException)
            {
                //No need to log anything
            }
        }

        private void DetachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
        {
            _logger.Info($"{commandParameter.Item1.Title} View detached...");
        }

        public DelegateCommand<bool?> MinimizeViewCommand => 
            _minimizeViewCommand ?? (_minimizeViewCommand = new DelegateCommand<bool?>(ExecuteMinimizeViewCommand));

        /// <summary>
        /// A null argument counts as false for the player state when the tab is active.
        /// VmdcMaximized ignores null, so a null only affects playback.
        /// </summary>
        public void ExecuteMinimizeViewCommand(bool? isActivated)
        {
            if (ActiveTab)
            {
                ChangePlayerState(isActivated.GetValueOrDefault());
            }
            
            VmdcMaximized(isActivated);
        }

        private void VmdcMaximized(bool? isMaximized)
        {
            if (isMaximized == null)
                return;

            // Only VMDC participants report maximize changes.
            if (TabVm is { IsVmdcParticipant: true })
            {
                TabVm.HandleMaximized(isMaximized);
            }
        }

        private bool _activeTab;
        
        public override bool ActiveTab
        {
            get => _activeTab;
            set
            {
                // The callback runs only when the value actually changes, so setting the same
                // value again does not touch the player.
                SetProperty(ref _activeTab, value, () =>
                {
                    ChangePlayerState(_activeTab);
                });
            }
        }

        public void ChangePlayerState(bool isActivated)
        {
            // Calls made before ExecuteOnLoad are dropped, not queued.
            if (_bootLoadingDone)
            {
                TabVm?.ChangePlayerState(isActivated);
            }
        }

        public bool IsLoggedOut => !_authService.IsLoggedIn;

        public MonitorInfoResponse MonitorInfoResponse => TabVm?.MonitorInfoResponse;

        public Guid Id { get; set; }

        /// <summary>
        /// Only the master resets the view manager and the static restore flag, which is what lets
        /// the next login restore again. Every view returns to MonitorId 0 and clears its per-login
        /// flags.
        /// </summary>
        private void Logout()
        {
            if (MasterVm)
            {
                _viewManager.OnLogout();
                _stateRestored = false;
            }

            TabVm?.DoLogout();
            IsVisible = false;
            MonitorId = 0;
            _authzSubscription?.Dispose();
            _authzSubscription = null;
            _disconnectNotified = false;
            _isWebSocketDown = false;
        }

        /// <summary>
        /// The order matters. _isDisposing is set first so monitor-stream callbacks stop.
        /// PreserveExcludedState and GetState run before TabVm is disposed, because they read from
        /// it. A master keeps its VMDC subscriptions and composite disposable and is not marked
        /// IsDisposed.
        /// </summary>
        public override void Dispose()
        {
            _isDisposing = true;
            PreserveExcludedState();
            _viewManager.UpdateState(this, null);
            _vmdcMonitoringService.DeRegisterMonitorView(this);
            Logout();
            base.Dispose();
            _subscription?.Dispose();
            _subscription = null;

            TabVm?.Dispose();
            TabVm = null;
            MonitoringResourceVm?.Dispose();
            MonitoringResourceVm = null;

            if (!MasterVm)
            {
                _vmdcSubscription?.Dispose();
                _vmdcCommandsSubscription?.Dispose();
                _compositeDisposable.Dispose();
                IsDisposed = true;
            }
            
        }

        /// <summary>
        /// State is re-announced only when the navigation URI is exactly the monitoring module and
        /// TabVm is a participant with a response.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _isActive = true;

            if (MasterVm)
            {
                GlobalState.SelectedMasterModule = Modules.MonitoringModule;
            }

            if(TabVm is { IsVmdcParticipant: true, MonitorInfoResponse: not null } &&
                string.Equals(navigationContext.Uri.OriginalString, Modules.MonitoringModule))
            {
                TabVm?.NotifyVmdcState(false);
            }
        }

        /// <summary>
        /// Always true, so navigation reuses this instance and does not create a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving for any other URI reports Idle for this monitor, if it has a response.
            _isActive = false;
            // Idle message when navigating away from the monitoring module
            if (TabVm?.MonitorInfoResponse != null &&
                !string.Equals(navigationContext.Uri.OriginalString, Modules.MonitoringModule))
            {
                _vmdcMonitoringService.NotifyVmdcState(VmdcState.Idle, TabVm.MonitorInfoResponse);
            }
        }

        /// <summary>
        /// TabVmState and MonitorInfoResponse are null when no TabVm exists. ViewId and MonitorId
        /// are always filled.
        /// </summary>
        public MonitoringVmState GetState()
        {
            var monitoringInfoResponse = TabVm?.MonitorInfoResponse;
                
            return new MonitoringVmState()
            {
                TabVmState = TabVm?.GetState(),
                ViewId = ViewId,
                MonitorInfoResponse = monitoringInfoResponse,
                MonitorId = MonitorId
            };
        }

        /// <summary>
        /// The loading flag covers only the synchronous LoadState call. It is clear again once this
        /// method returns.
        /// </summary>
        public void LoadState(MonitoringVmState state)
        {
            _isStateLoading = true;
            LoadState(state, false);
            Task.Delay(2000);
            _isStateLoading = false;
        }

        /// <summary>
        /// The state must be non-null, since ViewId is read from it. With delayed set to true, the
        /// state is also saved for the detached branch of ExecuteLoadState, which reconciles and
        /// reloads it once the monitor list arrives.
        /// </summary>
        public void LoadState(MonitoringVmState state, bool delayed)
        {
            if (delayed)
            {
                _monitoringVmState = state;
            }

            ViewId = state.ViewId;

            if (TabVm != null)
            {
                TabVm?.LoadState(state.TabVmState);
            }
        }
        
        /// <summary>
        /// Clears LayoutSetting. A non-blank DetachedViewId must be a Guid string, because it
        /// becomes this view's ViewId.
        /// </summary>
        private void ProcessDetachedMonitoringInfo(MonitorInfoResponse monitorInfoResponse)
        {
            monitorInfoResponse.LayoutSetting = null;
            if (!string.IsNullOrWhiteSpace(monitorInfoResponse.DetachedViewId))
            {
                ViewId = Guid.Parse(monitorInfoResponse.DetachedViewId);
            }
        }

        /// <summary>
        /// Maps a saved monitor onto the monitors available now, editing the saved response in
        /// place. The master asks for the main monitor and a detached view asks by saved Id. If no
        /// match exists, the next free entry is used and the miss is logged. A saved state without
        /// a response gets a new main monitor on the master and stays empty on a detached view.
        /// </summary>
        private void ReconcileStateMonitoringInfo(MonitoringVmState monitoringVmState)
        {
            var monitorInfoResponse = monitoringVmState.MonitorInfoResponse;

            if (monitorInfoResponse != null)
            {
                var newMonInfo = MasterVm ? _vmdcMonitoringService.GetNextMonitoringInfo(isMainMonitor: true, false) : _vmdcMonitoringService.GetNextMonitoringInfo(monitorInfoResponse.Id);

                if (newMonInfo != null)
                {
                    if(!string.IsNullOrWhiteSpace(newMonInfo.DetachedViewId))
                        monitoringVmState.ViewId = Guid.Parse(newMonInfo.DetachedViewId);
                }
                else
                {
                    newMonInfo = _vmdcMonitoringService.GetNextMonitoringInfo();
                    // If the fallback entry has no DetachedViewId, the current ViewId is kept.
                    monitoringVmState.ViewId = !string.IsNullOrWhiteSpace(newMonInfo.DetachedViewId) ? Guid.Parse(newMonInfo.DetachedViewId) : ViewId;
                    _logger.Info($"Monitor id couldn't be mapped for MonitorInfoResponse Id : {monitorInfoResponse.Id}, All Machine specific Monitors : {_vmdcMonitoringService.AllMachineSpecificMonitors.Select(v => v.MonitorInfo?.Id)} ");
                }

                // A missing monitor number is filled with the next free one, so the .Value read
                // below never sees null.
                if (newMonInfo.MonitorId == null)
                {
                    var nextMonitor = _vmdcMonitoringService.GetNextMonitor();
                    newMonInfo.MonitorId = nextMonitor;
                }
                
                // Runs before the fields are copied, so the view registers with the service under
                // the new monitor number.
                SetMonitorId(newMonInfo.MonitorId.Value);

                monitorInfoResponse.MonitorId = newMonInfo.MonitorId;
                monitorInfoResponse.Id = newMonInfo.Id;
                monitorInfoResponse.GridId = newMonInfo.GridId;
                monitorInfoResponse.Name = newMonInfo.Name;
                monitorInfoResponse.MonitorName = newMonInfo.MonitorName;
                monitorInfoResponse.IsAutoLayout = newMonInfo.IsAutoLayout;
                monitorInfoResponse.IsEnable = newMonInfo.IsEnable;
            }
            else
            {
                if (MasterVm)
                {
                    CalculateMainMonitorState();
                    monitoringVmState.MonitorInfoResponse = TabVm.MonitorInfoResponse;
                }
            }
        }

        /// <summary>
        /// A callback applies an update only when the user is logged in, the view is not disposing,
        /// and the update's DetachedViewId matches this view's, compared without case.
        /// </summary>
        private void SubscribeMonitorUpdates()
        {
            if (_vmdcSubscription == null)
            {
                _vmdcSubscription = _vmdcMonitoringService.SpecificMonitorStream.Where(v => v != null && _authService.IsLoggedIn).Subscribe(v =>
                {

                    if (_isDisposing)
                        return;

                    var detachedViewId = TabVm?.MonitorInfoResponse?.DetachedViewId;

                    if (v.DetachedViewId.EqualsIgnoreCase(detachedViewId))
                    {
                        UpdateMonitorViewStatus(v);
                    }
                });
            }
        }

        /// <summary>
        /// With no monitor number yet and a TabVm present, the next monitor number is fetched, or 0
        /// if there is none. Otherwise 0 and then the old value are written, so the setter runs
        /// again and the number ends where it started.
        /// </summary>
        private void SetMonitorId(bool isMainMonitor = false)
        {
            if (MonitorId == 0 && TabVm != null)
            {
                SetMonitorId(_vmdcMonitoringService
                    .GetNextMonitoringInfo(isMainMonitor).MonitorId.GetValueOrDefault());
            }
            else
            {
                var monId = MonitorId;
                MonitorId = 0;
                MonitorId = monId;
            }
        }

        /// <summary>
        /// Sends the number to the resources view model and TabVm. The view registers with the
        /// monitoring service on every call where TabVm exists.
        /// </summary>
        private void SetMonitorId(int monitorId)
        {
            MonitorId = monitorId;

            if (MonitoringResourceVm != null)
            {
                MonitoringResourceVm.MonitorId = monitorId;
            }

            if (TabVm != null)
            {
                TabVm.MonitorId = monitorId;
                _vmdcMonitoringService.RegisterMonitorView(this);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// _bootLoadingDone is set before the load, so player-state changes made during restore
        /// reach TabVm.
        /// </summary>
        private void ExecuteOnLoad()
        {
            _bootLoadingDone = true;
            ExecuteLoadState();
            TabVm?.OnLoad();
        }

        private void ExecuteLoadState()
        {
            // Taking this branch means the master has already been chosen. A detached view waits
            // for the first non-null monitor list on the UI thread. A master that lands here, for
            // example twice at login, does nothing.
            if (_stateRestored)
            {
                if (!MasterVm)
                {
                    _vmdcMonitoringService.AllMonitorStream.Where(l => l != null).Take(1).ObserveOn(RxApp.MainThreadScheduler).Subscribe(k =>
                    {
                        // Uses the saved state if there is one. Otherwise it takes the next free
                        // monitor entry and fills a missing monitor number.
                        if (_monitoringVmState != null)
                        {
                            ReconcileStateMonitoringInfo(_monitoringVmState);
                            LoadState(_monitoringVmState);
                            TabVm.MonitorInfoResponse = _monitoringVmState?.MonitorInfoResponse;
                            _monitoringVmState = null;
                        }
                        else
                        {
                            var monInfo = _vmdcMonitoringService.GetNextMonitoringInfo();

                            ProcessDetachedMonitoringInfo(monInfo);
                            TabVm.MonitorInfoResponse = monInfo;
                            var nextMonitor =monInfo.MonitorId ?? _vmdcMonitoringService.GetNextMonitor();
                            monInfo.MonitorId = nextMonitor;

                            SetMonitorId(monInfo.MonitorId.Value);
                        }

                        // The pending broadcast request is passed once and then cleared.
                        TabVm.RegisterMonitorOnServer(ViewId.ToString(), _vmdcBroadcastRequested);
                        _vmdcBroadcastRequested = false;
                        SubscribeMonitorUpdates();
                        // Persist state after reconciliation so upcoming window restarts have a valid ID
                        PreserveState();
                    });
                }

                return;
            }

            // Set before anything else, so views that load later take the detached branch.
            _stateRestored = true;
            MasterVm = true;

            MonitoringResourceVm ??= ContainerLocator.Container.Resolve<MonitoringResourceVm>();

            _viewManager.OnLogin();

            if (TabVm != null)
            {
                TabVm.IsMasterVm = true;
                TabVm.SubscribeVmdcEvents();
            }

            var stateApplied = false;
            // When returning to the last display with a cached main state, the state is applied
            // only after the first true authorization update and then the first monitor list. The
            // view manager restores detached windows on the first monitor list regardless of this.
            if (ReturnToLastDisplay())
            {
                var monitoringVmState = _cacheService.GetState<MonitoringVmState>("MonitoringMainState", true);
                
                if(monitoringVmState != null)
                {
                    stateApplied = true;
                    _authzSubscription = _authZService.UpdateStream.Where(v => v).Take(1).ObserveOn(RxApp.MainThreadScheduler).Subscribe(v =>
                    {
                        _vmdcMonitoringService.AllMonitorStream.Where(l => l != null).Take(1).ObserveOn(RxApp.MainThreadScheduler).Subscribe(k =>
                        {
                            ReconcileStateMonitoringInfo(monitoringVmState);
                            LoadState(monitoringVmState);
                            TabVm.MonitorInfoResponse = monitoringVmState.MonitorInfoResponse;
                            TabVm?.RegisterMonitorOnServer(ViewId.ToString(), false);
                            SubscribeMonitorUpdates();
                        });
                    });
                }

                _vmdcMonitoringService.AllMonitorStream.Where(l => l != null).Take(1).Subscribe(k =>
                {
                    Application.Current?.Dispatcher?.InvokeAsync(() =>
                    {
                        _viewManager.LoadState();
                    });
                });
            }
            else
            {
                // Not returning to the last display also deletes the cached main state, so it is
                // not reused at a later login.
                _cacheService.DeleteState<MonitoringVmState>("MonitoringMainState", true);
            }

            // Without a cached state, a new main monitor is set up once the monitor list arrives.
            if (!stateApplied)
            {
                SubscribeMonitorList();
            }
        }

        /// <summary>
        /// Uses the first machine-specific monitor marked as main. If there is none, the saved Id
        /// is replaced with the empty Guid string. When a match exists, its DetachedViewId must
        /// parse as a Guid.
        /// </summary>
        private void ReconcileState(MonitoringVmState monitoringVmState)
        {
            var monitorInfoResponse = monitoringVmState.MonitorInfoResponse;

            var newMonInfo = _vmdcMonitoringService.AllMachineSpecificMonitors.FirstOrDefault(v => v.MonitorInfo.GetWindowState()?.IsMainMonitor == true)?.MonitorInfo;
            
            if (monitorInfoResponse != null)
            {
                if (newMonInfo != null)
                {
                    monitorInfoResponse.Id = newMonInfo.Id;
                    monitorInfoResponse.GridId = newMonInfo.GridId;
                    monitorInfoResponse.Name = newMonInfo.Name;
                    monitorInfoResponse.MonitorName = newMonInfo.MonitorName;
                    monitorInfoResponse.IsAutoLayout = newMonInfo.IsAutoLayout;
                    monitorInfoResponse.IsEnable = newMonInfo.IsEnable;
                    monitoringVmState.ViewId = Guid.Parse(newMonInfo.DetachedViewId);
                }
                else
                    monitorInfoResponse.Id = Guid.Empty.ToString();
            }
        }

        private void SubscribeMonitorList()
        {
            // Only the first non-null list is used. The main monitor is set up, registered and
            // subscribed for updates on the UI thread.
            _vmdcMonitoringService.AllMonitorStream.Where(v => v != null).Take(1).ObserveOn(RxApp.MainThreadScheduler).Subscribe(v =>
            {
                CalculateMainMonitorState();
                TabVm?.RegisterMonitorOnServer(ViewId.ToString(), false);
                SubscribeMonitorUpdates();
            });
        }

        private void CalculateMainMonitorState()
        {
            var monInfo = _vmdcMonitoringService.GetNextMonitoringInfo(isMainMonitor: true, true);

            // If monitor info is missing, provide defaults for a fresh main monitor
            var monitorSetId = monInfo.MonitorId ?? _vmdcMonitoringService.GetNextMonitor();
            monInfo.MonitorId = monitorSetId;
            SetMonitorId(monInfo.MonitorId.Value);

            if (!string.IsNullOrWhiteSpace(monInfo?.DetachedViewId))
            {
                ViewId = Guid.Parse(monInfo.DetachedViewId);
            }

            // The main monitor always starts from the Basic_Layout_1 view name, whatever layout
            // the entry had.
            monInfo.LayoutSetting =
                VmdcVmsRescuer.GetViewName(LayoutTemplateKeys.Basic_Layout_1);

            if (TabVm != null)
            {
                TabVm.MonitorInfoResponse = monInfo;
            }
        }

        /// <summary>
        /// When GlobalState.IsSystemAutoLogin equals false, the login-UI setting is used. Otherwise
        /// the general setting is used. Missing settings count as false.
        /// </summary>
        public bool ReturnToLastDisplay()
        {
            if(GlobalState.IsSystemAutoLogin == false)
            return _userSettingsService?.UserSettings?.LocalSettings.LoginUIReturnToLastDisplay ?? false;
            
            return _userSettingsService?.UserSettings?.LocalSettings.ReturnToLastDisplay ?? false;
        }

        /// <summary>
        /// Only for the master, and not once the license has expired. Writes the main state and
        /// then asks the view manager to save detached views.
        /// </summary>
        private void ExecuteSaveState()
        {
            if (MasterVm)
            {
                GlobalState.SelectedMasterModule = Modules.MonitoringModule;
                if (!IsLicenseExpired)
                {
                    var state = GetState();

                    if (state != null)
                    {
                        _cacheService.SaveState("MonitoringMainState", state, true);
                    }

                    _viewManager.SaveState();
                }
            }
        }

        /// <summary>
        /// The master writes only its own cached main state. A detached view records its state and
        /// window layout in the view manager, and then the view manager saves everything. Nothing
        /// is saved once the license has expired.
        /// </summary>
        private void PreserveState()
        {
            if (!IsLicenseExpired)
            {
                if (MasterVm)
                {
                    var state = GetState();
                    
                    if (state != null)
                    {
                        _cacheService.SaveState("MonitoringMainState", state, true);
                    }
                }
                else
                {
                    var moduleState = new ModuleState()
                    {
                        MonitoringVmState = GetState(),
                        LayoutInfo = _viewManager.GetLayoutInfo(this)
                    };

                    _viewManager.MaterializeState(this, moduleState);
                    _viewManager.SaveState();
                }
            }
        }

        private bool _preLogoutInProgress;

        /// <summary>
        /// Skipped when there is no monitor Id or a pre-logout is running. The state is recorded at
        /// once. After three seconds it is marked IsExcludedFromRTLD and saved, unless pre-logout
        /// started in the meantime. For example, a window closed one second before logout is not
        /// marked.
        /// </summary>
        private void PreserveExcludedState()
        {
            if (MonitorInfoResponse?.Id == null || _preLogoutInProgress)
            {
                return;
            }

            var moduleState = new ModuleState
            {
                MonitoringVmState = GetState(),
                LayoutInfo = _viewManager.GetLayoutInfo(this)
            };

            _viewManager.MaterializeState(this, moduleState);

            Task.Run(async () =>
            {
                await Task.Delay(3000);
                if (!_preLogoutInProgress)
                {
                    moduleState.IsExcludedFromRTLD = true;
                    _viewManager.SaveState();
                }
            });
        }

        /// <summary>
        /// The flag is set first, so Dispose's PreserveExcludedState returns early. The state
        /// recorded here is therefore not marked as excluded. A detached view records its state and
        /// disposes, logging any failure. The master saves through ExecuteSaveState.
        /// </summary>
        private void HandlePreLogoutEvent()
        {
            _preLogoutInProgress = true;
            var moduleState = new ModuleState()
            {
                MonitoringVmState = GetState(),
                LayoutInfo = _viewManager.GetLayoutInfo(this)
            };

            NotifyVmdcDisconnect(moduleState);
            
            if (!MasterVm)
            {
                _subscriptionToken?.Dispose();
                _viewManager.MaterializeState(this, moduleState);

                try
                {
                   Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Error("PreLogout error : ", ex);
                }
            }
            else
            {
                ExecuteSaveState();
            }
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Fills a missing monitor number, then updates TabVm's layout and response. RunContext is
        /// saved only when the number changes, before SetMonitorId moves to it. For example, with
        /// MonitorId 2 and an incoming 5, the context is saved and the view then switches to 5.
        /// </summary>
        public void UpdateMonitorViewStatus(MonitorInfoResponse monitorInfoResponse)
        {
            if (monitorInfoResponse.MonitorId == null)
            {
                var nextMonitor = _vmdcMonitoringService.GetNextMonitor();
                monitorInfoResponse.MonitorId = nextMonitor;
            }

            if (TabVm != null)
            {
                // Refreshing the command's can-execute state must happen on the UI thread. It is
                // queued, so it may run after the updates below.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    TabVm.AddVmdcLayout.RaiseCanExecuteChanged();
                });
                TabVm?.UpdateLayoutFromAlarmMonitor(monitorInfoResponse);
                TabVm.UpdateMonitoringInfoResponse(monitorInfoResponse);     
            }
            
            if (MonitorId != monitorInfoResponse.MonitorId) 
            {
                RunContext?.SaveState();
            }
            
            SetMonitorId(monitorInfoResponse.MonitorId.Value);
        }

        /// <summary>
        /// Gives the monitoring service the base MonitorId through the IMonitorView contract.
        /// </summary>
        int IMonitorView.MonitorId => MonitorId;

        #endregion      
    }
}
