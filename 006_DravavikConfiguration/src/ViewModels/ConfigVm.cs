/*
 * Drives the configuration module's view. It switches between a home list of sections and a
 * details pane, shows only the sections that authorization and license state allow, and asks
 * whether to save, discard or stay when the user leaves an edited section. The constructor links
 * the home and details child view models through commands and gives every section the same
 * RunContext, whose navigation requests open sections. It also subscribes to version, server,
 * license and authorization streams. The navigate-back handler waits on a TaskCompletionSource
 * that the dialog commands complete. Most subscriptions go into one CompositeDisposable, which
 * Dispose releases together with the children.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Prism.Commands;
using Prism.Navigation;
using Unity;
using Prism.Common;
using Prism.Navigation.Regions;
using System.Reactive;
using Dravavik.Common;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using static Dravavik.Common.Modules;
using Dravavik.Common.Helpers;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Services;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Model;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Configuration.ViewModels
{
    public class ConfigVm : ModuleVmBase, IConfirmNavigationRequest
    {
        protected DialogVm SaveDialogVm;
        /// <summary>
        /// Set only while the navigate-back flow waits for a dialog answer. The dialog commands
        /// complete it with true (save), false (discard) or null (stay).
        /// </summary>
        protected TaskCompletionSource<bool?> _tcs;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// True only for the first ConfigVm built in the process, and only that instance writes
        /// GlobalState.SelectedMasterModule.
        /// </summary>
        private readonly bool _isMasterVm;
        /// <summary>
        /// Static and never cleared, so later instances see it set and stay non-master.
        /// </summary>
        private static bool _isMasterVmGlobalFlag;

        public ConfigDetailsVm ConfigDetailsVm
        {
            get { return _configDetailsVm; }
            set
            {
                SetProperty(ref _configDetailsVm, value);
            }
        }
        
        
        public ConfigHomeVm ConfigHomeVm
        {
            get { return _configHomeVm; }
            set
            {
                SetProperty(ref _configHomeVm, value);
            }
        }

        private bool _allowDetachWindow;
        private readonly IServerStatusNotifier _serverStatusNotifier;
        private readonly ISystemLogger _logger;
        private readonly List<ConfigSectionBaseVm> _configSectionVmList;
        private ConfigDetailsVm _configDetailsVm;
        private ConfigHomeVm _configHomeVm;
        /// <summary>
        /// Pulsed on license and authorization changes. The two-second sample in AddSubscriptions
        /// uses it to decide on a forced logout.
        /// </summary>
        private readonly Subject<object> _notificationStream = new Subject<object>();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private string _licenseWarning = "License will expire in 25 days";

        public ConfigVm(ILicenseService licenseService, IServerStatusNotifier serverStatusNotifier,
            IAppVersionHandler appVersionHandler, ConfigDetailsVm configDetailsVm, ConfigHomeVm configHomeVm,
            List<ConfigSectionBaseVm> configSectionVmList)
        {
            _licenseService = licenseService;
            _serverStatusNotifier = serverStatusNotifier;
            // _auditLogger is created in the ModuleVmBase constructor, which has already run by
            // this point.
            _auditLogger.Register("Configuration");
            _logger = ModuleService.Logger;
            ConfigDetailsVm = configDetailsVm;
            ConfigHomeVm = configHomeVm;
            _configSectionVmList = configSectionVmList;
            // Must follow the ConfigDetailsVm assignment, because the dialog's OkCommand reads
            // ConfigDetailsVm.HasError for its can-execute.
            ConfigureSaveDialog();
            DetachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(DetachView);
            // Picking a section on the home list opens it in the details pane and hides home.
            ConfigHomeVm.Navigate = new DelegateCommand<ConfigSectionBaseVm>((o) =>
            {
                ConfigDetailsVm.ExecuteSelection(o);                
                ShowHome = false;
            });
            ConfigDetailsVm.NavigateBack = new DelegateCommand(ExecuteNavigateBackCommand);
            
            AddSubscriptions(appVersionHandler);
            // The first instance to reach this claims the master role.
            if (!_isMasterVmGlobalFlag)
            {
                _isMasterVmGlobalFlag = true;
                _isMasterVm = true;
            }            

            ShowHome = true;
            
            Init();
            
            // A SerialDisposable disposes its previous inner subscription on each assignment. So
            // each non-null auth update replaces the earlier section-filter subscription instead
            // of adding another.
            var authSectionSubscription = new SerialDisposable();
            _disposables.Add(authSectionSubscription);
            _disposables.Add(_authZService.AuthUpdateStream.Subscribe(v =>
            {
                if (v != null)
                {
                    authSectionSubscription.Disposable = GetAuthZStream().Subscribe(s =>
                    {                        
                        // Both panes get the same filtered list, so home and details always offer
                        // the same sections.
                        var filteredSectionVm = _configSectionVmList.Where(x => ValidateAuth(x.SectionCategory)).ToList();
                        ConfigDetailsVm.Load(filteredSectionVm);
                        ConfigHomeVm.Load(filteredSectionVm);
                    });
                }
            }));
            
            RunContext = new RunContext();
            // Navigation requests raised by any section through the shared RunContext end up in
            // LoadConfigSection.
            _disposables.Add(RunContext.NavigationRequestStream.Subscribe(LoadConfigSection));
            
            _configSectionVmList.ForEach(v =>
            {
                v.RunContext = RunContext; 
            });
            
            _logger.Info("ConfigVm created...");
        }

        /// <summary>
        /// Decides whether a section category is shown. Resources and UserManagement also need an
        /// unexpired license. For example, a user allowed Resources while IsLicenseExpired is true
        /// gets false. Categories not listed are always shown.
        /// </summary>
        private bool ValidateAuth(SectionCategory s)
        {
            return s switch
            {
                SectionCategory.NetworkDevices => _authZService.AllowNetworkDevices,
                SectionCategory.Resources => _authZService.AllowResources && !IsLicenseExpired,
                SectionCategory.PartnerResources => _authZService.AllowPartnerResources,
                SectionCategory.Advanced => _authZService.AllowAdvanced,
                SectionCategory.UserManagement => _authZService.AllowUserManagement && !IsLicenseExpired,
                SectionCategory.System => _authZService.AllowSystem,
                SectionCategory.Maintenance => _authZService.AllowMaintenance,
                _ => true,
            };
        }

        /// <summary>
        /// Ok runs DialogSaveCommand. Cancel runs DialogDoNotSaveCommand, which also handles
        /// dismissal through its string parameter.
        /// </summary>
        private void ConfigureSaveDialog()
        {
            SaveDialogVm = new DialogVm()
            {
                Margin = new System.Windows.Thickness(left: 0, top: 200, right: 0, bottom: 0), 
                Width = 400,
                Height = 200,
                Content = new AlertVm() { Content = _localeService.GetLocaleString("confirmBody"), OkContent = "Save", CancelContent = _localeService.GetLocaleString("not_save"), IsAddonButtonVisible = true },
                ShowHeader= true,
                Header = _localeService.GetLocaleString("confirmHeader"),
                OkCommand = DialogSaveCommand,
                CancelCommand = DialogDoNotSaveCommand
            };
        }
        private ICommand _dialogDoNotSaveCommand;
        public ICommand DialogDoNotSaveCommand => _dialogDoNotSaveCommand ?? (_dialogDoNotSaveCommand = new DelegateCommand<string>(ExecuteDialogDoNotSaveCommand));

        private ICommand _dialogSaveCommand;
        /// <summary>
        /// Cannot run while the details pane has errors. Prism re-queries this whenever
        /// ConfigDetailsVm.HasError changes.
        /// </summary>
        public ICommand DialogSaveCommand => _dialogSaveCommand ?? (_dialogSaveCommand = new DelegateCommand(ExecuteDialogSaveCommand, () => !ConfigDetailsVm.HasError).ObservesProperty(() => ConfigDetailsVm.HasError));

        /// <summary>
        /// Turns the cancel parameter into the awaited answer. "True" means the dialog was
        /// dismissed and gives null (stay). "False" gives false (discard). Anything that does not
        /// parse, null included, also gives null.
        /// </summary>
        protected virtual void ExecuteDialogDoNotSaveCommand(string cancelled)
        {
            if (bool.TryParse(cancelled, out bool isCancelled))
            {
                _tcs.SetResult(isCancelled ? null : false);
            }
            else
            {
                _tcs.SetResult(null);
            }
        }

        protected virtual void ExecuteDialogSaveCommand()
        {
            _tcs.SetResult(true);
        }
        
        /// <summary>
        /// Returns to home, asking first if the selected section has unsaved changes. A true answer
        /// saves and a false answer resets, both with the flag true. A null answer hides the dialog
        /// and keeps the details pane open. Because the method is async void, any exception is
        /// swallowed here.
        /// </summary>
        private async void ExecuteNavigateBackCommand()
        {
            try
            {
                if (ConfigDetailsVm.SelectedConfigVm is {IsDirty: true})
                {
                    ConfigDetailsVm.ValidateCanSave();
                    _tcs = new TaskCompletionSource<bool?>();
                    ShowDialog(SaveDialogVm);
                    var result = await _tcs.Task;
                    // Cleared once answered, so dialog commands outside this flow have no pending
                    // task.
                    _tcs = null;                
                    if (result != null)
                    {
                        if ((bool)result)
                        {
                            ConfigDetailsVm.SelectedConfigVm.Save(true);
                        }
                        else
                        {
                            ConfigDetailsVm.SelectedConfigVm.Reset(true);
                        }
                    }
                    HideDialog(SaveDialogVm);                
                    // The user chose to stay, so home is not shown.
                    if (result == null)
                    {
                        return;
                    }
                }
                ShowHome = true;
            }
            catch (Exception )
            {
                // ignored
            }
        }
        private bool _showHome;
        private ICommand _closingViewCommand;

        public ICommand ClosingViewCommand =>
            _closingViewCommand ?? (_closingViewCommand = new DelegateCommand(ExecuteClosingViewCommand));

        /// <summary>
        /// Closing the view disposes this whole view model and its children.
        /// </summary>
        private void ExecuteClosingViewCommand()
        {
            Dispose();
        }

        public bool ShowHome
        {
            get { return _showHome; }
            set
            {
                SetProperty(ref _showHome, value);
            }
        }

        /// <summary>
        /// Wires the constructor's stream subscriptions. Each one goes into _disposables so Dispose
        /// ends them all.
        /// </summary>
        private void AddSubscriptions(IAppVersionHandler appVersionHandler)
        {
            _disposables.Add(appVersionHandler.SupportedFeaturesStream
                .Subscribe(v =>
                {
                    IsNative = v.ConfigModuleSupported;
                }));

            _disposables.Add(
                _serverStatusNotifier.ServerUpgradeStatus.Where(v => v.SourceType == SourceType.AppServer)
                    .Subscribe(v =>
                    {
                        // An upgrade counts as running only if the event is Active and has no
                        // ErrorCode key. The module is disabled while it runs. Otherwise it is
                        // enabled and LicenseInfo gets the offline text.
                        var isUpgradeRunning = v.EventState == EventState.Active && v.GetKeyValue("ErrorCode") == null;
                        LicenseInfo = isUpgradeRunning
                            ? _localeService.GetLocaleString("application_server_upgrade_running_msg")
                            : "App Server is Offline";
                        IsEnabled = !isUpgradeRunning;
                    })
            );
            // This runs alongside the base class's own authorization subscription. This one also
            // records detach permission and pulses the logout check.
            _disposables.Add(GetAuthZStream().Subscribe(ValidateAuthZ));
            _disposables.Add(GetAppServerStatus().Subscribe(NotifyAppServerStatus));
            // Null values are filtered out, which is why the non-null assertion below holds.
            _disposables.Add(_licenseService.LicenseStream.Where(v => v is not null)
                .Subscribe(v =>
                {
                    IsLicenseExpired = v!.Value;
                    _notificationStream.OnNext(new object());
                }));            

            // Sample emits at most once per two seconds, and only if a pulse arrived in that
            // window. The user is logged out when the license has expired, the module is hidden
            // and a session is active.
            _disposables.Add(_notificationStream.Sample(TimeSpan.FromSeconds(2))
                .Subscribe(v =>
                {
                    if (IsLicenseExpired && !IsVisible && _authService.IsLoggedIn)
                    {
                        _authService.Logout();
                    }
                }));

            _disposables.Add(_licenseService.LicenseInfoStream.Subscribe(v =>
            {
                if (v != null)
                {
                    // Days are rounded up: an expiration 2.3 days ahead gives 3. A missing date
                    // becomes DateTime.MinValue, which gives a negative count and clears the
                    // warning. The warning is also cleared for any state other than Licensed.
                    int expirationDays = (int)Math.Ceiling((double)((v.ExpirationDate.GetValueOrDefault() - DateTime.Now).TotalDays));
                    LicenseWarning = ((expirationDays >= 0) && (v.State == State.Licensed))
                        ? $"{_localeService.GetLocaleString("license")} {expirationDays} {_localeService.GetLocaleString("days_left")}"
                        : "";
                }
            }));
        }

        public string LicenseWarning
        {
            get { return _licenseWarning; }
            set
            {
                SetProperty(ref _licenseWarning, value);
            }
        }

        /// <summary>
        /// Refreshes visibility and detach permission, then pulses the notification stream so the
        /// logout condition is checked again.
        /// </summary>
        private void ValidateAuthZ(bool state)
        {
            IsVisible = _authZService.AllowConfiguration;
            _allowDetachWindow = _authZService.AllowDetachWindow;
            _notificationStream.OnNext(new object());
        }
        
        private void NotifyAppServerStatus(bool state)
        {
            IsEnabled = state;
        }

        /// <summary>
        /// Only the master instance claims the selected master module. Cancellation of the audit
        /// log call is ignored, and other exceptions are not caught here.
        /// </summary>
        protected override async void ExecuteTabClickedCommand()
        {
            try
            {
                if (_isMasterVm)
                {
                    GlobalState.SelectedMasterModule = Modules.ConfigModule;
                }

                await _auditLogger.Log("Configuration", "Configuration", "Click",
                    "Clicked to: Configuration");
            }
            catch (TaskCanceledException)
            {
                // ignored
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> DetachViewCommand { get; private set; }

        [Dependency("ConfigurationViewManager")]
        public IViewManager ViewManager { get; set; }

        /// <summary>
        /// The parameter is not used. Detaching happens only when authorization allowed it at the
        /// last auth update.
        /// </summary>
        private void DetachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
        {
            if (!_allowDetachWindow)
            {
                return;
            }

            ViewManager.Detach(RegionNames.ConfigurationView);
        }
        private bool _isNative;
        private string _url;

        public bool IsNative
        {
            get { return _isNative; }
            set
            {
                SetProperty(ref _isNative, value);
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                SetProperty(ref _url, value);
            }
        }

        /// <summary>
        /// Both branches navigate to the section. When another module is selected, the master
        /// instance first claims the selection.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (GlobalState.SelectedMasterModule == Modules.ConfigModule)
            {
                NavigateToSection(navigationContext);
            }
            else
            {
                if (_isMasterVm)
                {
                    GlobalState.SelectedMasterModule = Modules.ConfigModule;
                }
                
                NavigateToSection(navigationContext);
            }
        }
        
        /// <summary>
        /// Like LoadConfigSection, but it passes the whole navigation context to the details pane
        /// and leaves ShowHome unchanged.
        /// </summary>
        private void HandleInternalNavigation(NavigationContext navigationContext)
        {
            var configTypeValue = navigationContext.Parameters.GetValue<ConfigTypeEnum?>("configType");
            if (configTypeValue == null)
            {
                return;
            }
            var sectionVm =
                _configSectionVmList.FirstOrDefault(v => v.CanHandle(configTypeValue));
            if (sectionVm != null)
            {
                ConfigDetailsVm.ExecuteSelection(sectionVm, navigationContext);
            }
        }  

        private void NavigateToSection(NavigationContext navigationContext)
        {
            LoadConfigSection(navigationContext.Parameters);
        }  
        
        /// <summary>
        /// Without a configType nothing changes. With one, the first section whose CanHandle
        /// accepts it is selected, along with the optional id. Home is hidden even if no section
        /// matched.
        /// </summary>
        private void LoadConfigSection(INavigationParameters parameters)
        {
            var type = parameters.GetValue<ConfigTypeEnum?>("configType");
            var id = parameters.GetValue<Guid?>("id");
            
            if (type == null)
            {
                return;
            }

            var sectionVm =_configSectionVmList.FirstOrDefault(v => v.CanHandle(type));
            if (sectionVm != null)
            {
                ConfigDetailsVm.ExecuteSelection(sectionVm, id);
            }

            ShowHome = false;
        }       

        /// <summary>
        /// Prism reuses this one instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (!ShowHome)
            {
                var selectedViewModel = ConfigDetailsVm.SelectedConfigVm;
                if (selectedViewModel != null)
                {
                    var _ = selectedViewModel.IsDirty;
                }
            }
        }

        /// <summary>
        /// The base is disposed first, then subscriptions and the RunContext, then the child view
        /// models and every section.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _disposables.Dispose();
            RunContext?.Dispose();
            ConfigHomeVm.Dispose();
            ConfigDetailsVm.Dispose();
            _configSectionVmList.ForEach(v => { v.Dispose(); });
        }

        /// <summary>
        /// After logout every section is reset with the flag true, then the details pane, and the
        /// home list is shown again.
        /// </summary>
        protected override void OnLogout()
        {
            base.OnLogout();
            _configSectionVmList.ForEach(v =>
            {
                v.Reset(true);
            });
            ConfigDetailsVm.Reset();
            ShowHome = true;
        }

        /// <summary>
        /// Navigation to a URI other than this module's name asks the details pane for
        /// confirmation, but only if no confirmation is already pending. The proxy clears the
        /// pending flag after passing on the answer. Navigation to this module, or any request
        /// while one is pending, is allowed immediately.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext,
            Action<bool> continuationCallback)
        {
            if (navigationContext?.Uri?.OriginalString != ModuleName && !_navigationInProgress)
            {
                var continuationProxy = new Action<bool>((allowNavigation) =>
                {
                    continuationCallback.Invoke(allowNavigation);
                    _navigationInProgress = false;
                });
                
                _navigationInProgress = true;
                ConfigDetailsVm?.ConfirmNavigationRequest(continuationProxy);
            }
            else
            {
                continuationCallback.Invoke(true);
            }
        }
        
        private bool _navigationInProgress;
    }
}
