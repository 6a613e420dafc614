/*
 * View model for a detached view window. AttachViewCommand passes a view and its container back to
 * the view manager. CloseViewCommand and a false login status both dispose this view model. It
 * also copies the local IsShowNumericIDsOnMonitors setting from the user settings stream into a
 * bindable property.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Windows.Input;
using Dravavik.Common.UI.ViewModels;
using System.Reactive.Linq;
using Dravavik.Common.Models.App.UserSettings;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class DetachedVm : ModuleVmBase
    {
        #region Variables
        IUserSettingsService _userSettingsService;
        IViewManager _viewManager;
        IDisposable _subscription;
        #endregion

        #region Properties
        public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> AttachViewCommand { get; private set; }
        ICommand _closeViewCommand;
        public ICommand CloseViewCommand => _closeViewCommand ?? (_closeViewCommand = new DelegateCommand(ExecuteOnClose));
        bool _isShowNumericIDsOnMonitors;
        #endregion

        public DetachedVm(IViewManager viewManager, IUserSettingsService userSettingsService)
        {
            _userSettingsService = userSettingsService;
            // A false login status disposes this view model, which also ends this subscription.
            _subscription = _authService.LoginStatusStream.Subscribe(v => {
                if (!v)
                {
                    Dispose();
                }
            });

            AttachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(AttachView);
            _viewManager = viewManager;

            // Pushes without LocalSettings leave the current IsShowNumericIDsOnMonitors value
            // unchanged.
            _userSettingsService.UserSettingsStream.Subscribe(v => {
                if (v?.LocalSettings != null)
                {
                    IsShowNumericIDsOnMonitors = v.LocalSettings.IsShowNumericIDsOnMonitors;
                }
            });
        }

        private void AttachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
        {
            // Item1 is the detachable view and Item2 its container, matching the order of the
            // generic parameters.
            _viewManager.ReAttach(commandParameter.Item1, commandParameter.Item2);
        }

        public bool IsShowNumericIDsOnMonitors
        {
            get { return _isShowNumericIDsOnMonitors; }
            set { SetProperty(ref _isShowNumericIDsOnMonitors, value); }
        }

        /// <summary>
        /// Base cleanup runs first; the subscription field is then set to null, so a repeated
        /// Dispose has nothing left to release.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            IsDisposed = true; // to handle close button click
            _subscription?.Dispose();
            _subscription = null;
        }
        private void ExecuteOnClose()
        {
            Dispose();
        }
    }
}
