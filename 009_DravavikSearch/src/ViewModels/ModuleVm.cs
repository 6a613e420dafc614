using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation.Regions;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Search.ViewModels
{
    /// <summary>
    /// Module-level view model for the search tab. It turns the login, authorization, app-server
    /// and license streams into disposal, visibility, enabled and detach state. It forwards
    /// navigation, minimize, logout and license-expiry events to the injected TabVm. The first
    /// instance constructed becomes the master, which alone updates
    /// GlobalState.SelectedMasterModule and notifies TabVm of license expiry; other instances
    /// dispose themselves when the license expires. Leaving the module waits for TabVm to answer
    /// through a confirmation callback, and _navigationInProgress marks that a confirmation is
    /// pending.
    /// </summary>
    internal class ModuleVm : ModuleVmBase, IConfirmNavigationRequest, IRegionAware
    {
        private IGenericService _genericService;
        private INotificationService _notificationService;
        private bool _isMasterVm;
        /// <summary>
        /// Shared by all instances: the first constructor to run sets it, so only that instance
        /// gets _isMasterVm set to true.
        /// </summary>
        private static bool _isMasterVmGlobalFlag;
        /// <summary>
        /// True while a navigation confirmation waits on TabVm. It is cleared by the wrapped
        /// callback or when navigating to another module.
        /// </summary>
        private bool _navigationInProgress;
        private ISystemLogger _logger;
        private IAuditLogger _auditLogger;
        private IVmdcService _monitorViewService;
        private ICommand _closingViewCommand;
        private DelegateCommand<bool?> _minimizeViewCommand;
        private bool _activeTab;
        private DialogVm _dialogVm;

        private bool CanDetach { get; set; }

        [Dependency("SearchViewManager")]
        public IViewManager ViewManager { get; set; }

        [Dependency]
        public IDialogService DialogService { get; set; }

        [Dependency]
        public TabVm TabVm { get; set; }

        public DelegateCommand DetachViewCommand
        {
            get;
            private set;
        }

        public string val { get; set; }

        /// <summary>
        /// Collects the login and license subscriptions so that Dispose can end them together.
        /// </summary>
        CompositeDisposable _subscriptions = new CompositeDisposable();

        public ModuleVm(IGenericService genericService, INotificationService notificationService, 
            ILicenseService licenseService, IVmdcService monitorViewService)
        {
            _genericService = genericService;
            _notificationService = notificationService;
            _monitorViewService = monitorViewService;
            _logger = _loggerFactory.GetSystemLogger(ModuleName);
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.SearchLogger);
            _auditLogger.Register("Search");

            
            DetachViewCommand = new DelegateCommand(DetachView, () => CanDetach);

            _logger.Info("Search Vm created");

            // A false login status ends the session. The module disposes itself when
            // DisposeOnLogout is set; otherwise it only runs Logout.
            _subscriptions.Add(_authService.LoginStatusStream.Subscribe(v =>
            {
                if (!v)
                {
                    if (DisposeOnLogout)
                    {
                        Dispose();
                    }
                    else
                    {
                        Logout();
                    }
                }
            }));

            GetAuthZStream().Subscribe(ValidateAuthZ);
            GetAppServerStatus().Subscribe(NotifyAppServerStatus);

            if (!_isMasterVmGlobalFlag)
            {
                _isMasterVmGlobalFlag = true;
                _isMasterVm = true;
            }

            // Only non-null license values are applied; each one updates IsLicenseExpired and
            // reruns the expiry handling.
            _subscriptions.Add(licenseService.LicenseStream.Where(v => v.HasValue).Subscribe(v =>
            {
                IsLicenseExpired = v.Value;
                OnLicenseExpiryChange();
            }));
        }

        /// <summary>
        /// Gets the closing view command.
        /// Raised when user clicks close button or command specified in module.xaml VMTemplate is executed.
        /// </summary>
        /// <value>
        /// The closing view command.
        /// </value>
        public ICommand ClosingViewCommand => _closingViewCommand ?? (_closingViewCommand = new DelegateCommand(ExecuteClosingViewCommand));

        /// <summary>
        /// Executes the closing view command.
        /// Once you execute the closing view command it will dispose the view.
        /// </summary>
        private void ExecuteClosingViewCommand()
        {
            Dispose();
        }

        /// <summary>
        /// Raises the license expired event.
        /// </summary>
        protected void OnLicenseExpiryChange()
        {
            // Nothing happens while the license is valid. Once it has expired, IsVisible always
            // ends up false, because the second operand is false.
            if (IsLicenseExpired)
            {
                IsVisible = (_authZService?.AllowSearch ?? true) && !IsLicenseExpired;

                if (_isMasterVm)
                {
                    // BeginInvoke queues the TabVm notification on the UI dispatcher instead of
                    // running it on the stream's thread. The null-conditional chain skips the call
                    // when there is no Application.
                    Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                    {
                        TabVm.OnLicenseExpired();
                    }));
                }
                else
                {
                    Dispose();
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Validates the authZ.
        /// </summary>
        /// <param name="state">if set to <c>true</c> [state].</param>
        private void ValidateAuthZ(bool state)
        {
            // Recomputed from the service's current flags, so the pushed state value is not read.
            // Visibility needs both search permission and an unexpired license.
            IsVisible = _authZService.AllowSearch && !IsLicenseExpired;
            CanDetach = _authZService.AllowDetachWindow;
        }

        /// <summary>
        /// Notifies the app server status.
        /// </summary>
        /// <param name="state">if set to <c>true</c> [state].</param>
        private void NotifyAppServerStatus(bool state)
        {
            IsEnabled = state;
        }

        /// <summary>
        /// Executes the tab clicked command.
        /// </summary>
        protected override async void ExecuteTabClickedCommand()
        {
            try
            {
                // Only the master records the search module as the selected master module; every
                // instance then logs the audit click.
                if (_isMasterVm)
                {
                    GlobalState.SelectedMasterModule = Modules.SearchModule;
                }

                await _auditLogger.Log("Search", "Search", nameof(LoggerActionStatus.Click), $"Clicked to: search");
            }
            catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
            { }
        }

        /// <summary>
        /// Gets the minimize view command.
        /// </summary>
        /// <value>
        /// The minimize view command.
        /// </value>
        public DelegateCommand<bool?> MinimizeViewCommand => _minimizeViewCommand ?? (_minimizeViewCommand = new DelegateCommand<bool?>(ExecuteMinimizeViewCommand));

        /// <summary>
        /// Executes the minimize view command.
        /// </summary>
        /// <param name="isActivated">The is activated.</param>
        protected virtual void ExecuteMinimizeViewCommand(bool? isActivated)
        {
            // Minimize and restore reach TabVm only for the selected tab; a null argument counts
            // as false.
            if (ActiveTab)
            {
                TabVm?.ChangePlayerState(isActivated.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Gets / sets a value indicating whether [active ТаЬ]. True if view is selected, otherwise false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [active ТаЬ]; otherwise, <c>false</c>.
        /// </value>
        public override bool ActiveTab
        {
            get { return _activeTab; }
            set { SetProperty(ref _activeTab, value, () => { }); }
        }

        /// <summary>
        /// Handles the state of the vmdc.
        /// </summary>
        private void HandleVmdcState()
        {
        }

        /// <summary>
        /// Gets / sets DialogVm
        /// </summary>
        public DialogVm DialogVm
        {
            get { return _dialogVm; }
            set { SetProperty(ref _dialogVm, value); }
        }

        /// <summary>
        /// Logs the event and detaches the view window.
        /// </summary>
        private void DetachView()
        {
            // Repeats the can-execute check so that a direct call still honours the
            // AllowDetachWindow permission.
            if (!CanDetach)
            {
                return;
            }

            _logger.Info("View detached...");

            ViewManager.Detach(RegionNames.SearchView);
        }


        #region IRegionAware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Activation order: mark the master module, tell TabVm it is active, then let it load
            // the view for this navigation.
            if (_isMasterVm)
            {
                GlobalState.SelectedMasterModule = Modules.SearchModule;
            }
            TabVm.OnModuleActivated();
            TabVm.LoadView(navigationContext);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so the region reuses this instance instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Navigating to ModuleName itself keeps TabVm active. Leaving to anything else
            // deactivates it and clears the pending-confirmation flag.
            if (navigationContext?.Uri?.OriginalString != ModuleName)
            {
                TabVm?.OnModuleDeActivated();
                _navigationInProgress = false;
            }
        }

        #endregion IRegionAware

        #region IConfirmNavigationRequest

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Leaving the module asks TabVm to confirm, through a wrapped callback that also
            // clears the in-progress flag. Navigation to ModuleName itself, or a request that
            // arrives while one is already pending, is answered true at once.
            if (navigationContext?.Uri?.OriginalString != ModuleName && !_navigationInProgress)
            {
                Action<bool> callback = new Action<bool>((v) =>
                {
                    continuationCallback.Invoke(v);
                    _navigationInProgress = false;
                });

                _navigationInProgress = true;

                TabVm?.ConfirmNavigationRequest(callback);
            }
            else
            {
                continuationCallback.Invoke(true);
            }
        }

        #endregion IConfirmNavigationRequest

        public void Logout()
        {
            // Clearing the expired flag means a later login starts unexpired until the license
            // stream reports otherwise.
            IsLicenseExpired = false;
            TabVm?.Logout();
        }

        /// <summary>
        /// Disposes ModuleVm object.
        /// </summary>
        public override void Dispose()
        {
            // Base cleanup runs first. Then the subscriptions end, TabVm is disposed when it is a
            // LocaleVm, and both references are nulled.
            base.Dispose();
            _subscriptions?.Dispose();
            _subscriptions = null;
            (TabVm as LocaleVm)?.Dispose();
            TabVm = null;
        }

    }
}
