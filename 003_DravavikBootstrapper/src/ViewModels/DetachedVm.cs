/*
 * Drives a detached view window: the attach command hands the view and its container back to the
 * view manager, and the close command disposes the view model. It mirrors the user setting for
 * showing numeric IDs on monitors. Two subscriptions are held, to login status and to user
 * settings; a logout disposes the view model, and Dispose releases both subscriptions and marks
 * IsDisposed.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App.UserSettings;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class DetachedVm : ModuleVmBase
    {
        private IUserSettingsService _userSettingsService;
        private IViewManager _viewManager;

        private IDisposable _subscription;
        private IDisposable _settingsSubscription;
        private ICommand _closeViewCommand;

        private bool _isShowNumericIDsOnMonitors;

        public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> AttachViewCommand { get; private set; }

        public ICommand CloseViewCommand => _closeViewCommand ?? (_closeViewCommand = new DelegateCommand(ExecuteOnClose));

        public DetachedVm(IViewManager viewManager, IUserSettingsService userSettingsService)
        {
            _userSettingsService = userSettingsService;

            // A logout disposes this view model, which unsubscribes this very subscription from
            // inside its own callback.
            _subscription = _authService.LoginStatusStream.Subscribe(v =>
            {
                if (!v)
                {
                    Dispose();
                }
            });

            AttachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(AttachView);
            _viewManager = viewManager;

            _settingsSubscription = _userSettingsService.UserSettingsStream.Subscribe(v =>
            {
                // Settings with null LocalSettings are ignored, keeping the last known value.
                if (v?.LocalSettings != null)
                {
                    IsShowNumericIDsOnMonitors = v.LocalSettings.IsShowNumericIDsOnMonitors;
                }
            });
        }

        private void AttachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
        {
            // Item1 is the detached view and Item2 is the container it is reattached to.
            _viewManager.ReAttach(commandParameter.Item1, commandParameter.Item2);
        }

        public bool IsShowNumericIDsOnMonitors
        {
            get { return _isShowNumericIDsOnMonitors; }
            set { SetProperty(ref _isShowNumericIDsOnMonitors, value); }
        }

        public override void Dispose()
        {
            base.Dispose();
            // IsDisposed is set after base disposal. Nulling the subscriptions means a repeated
            // Dispose, such as a logout after close, finds them null and skips them.
            IsDisposed = true;

            _subscription?.Dispose();
            _subscription = null;
            _settingsSubscription?.Dispose();
            _settingsSubscription = null;
        }

        /// <summary>
        /// Closing the window disposes the view model and its subscriptions.
        /// </summary>
        private void ExecuteOnClose()
        {
            Dispose();
        }
    }
}
