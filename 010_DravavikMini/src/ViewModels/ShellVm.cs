/*
 * View model for the shell window. On construction it applies the default theme and loads the Mini
 * app settings. Its profile menu command routes a menu name to the injected user settings or About
 * view models, or shuts the application down.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Mini.ViewModels
{
    public class ShellVm : LocaleVm
    {
        private ISystemLogger _logger;

        /// <summary>
        /// Unity fills these [Dependency] properties after the constructor has run, so a
        /// UserSettingVm first created here reads settings already loaded below; they stay null if
        /// ShellVm is built outside the container.
        /// </summary>
        [Dependency] public AboutUSVm AboutUSVM { get; set; }
        
        [Dependency]
        public UserSettingVm UserSettingVm { get; set; }

        public ICommand ProfileMenuSelectionCommand => _profileMenuSelectionCommand ?? (_profileMenuSelectionCommand = new DelegateCommand<string>(ExecuteProfileMenuSelectionCommand));

        private ICommand _profileMenuSelectionCommand;

        public ShellVm(IThemeManager themeManager, Services.IAppSettingsProvider appSettingsProvider, ILoggerFactory loggerFactory)
        {
            themeManager.ApplyTheme(themeManager.DefaultTheme);
            appSettingsProvider.LoadSettings();
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
        }

        private bool _userDropdownOpen;

        public bool UserDropdownOpen
        {
            get { return _userDropdownOpen; }
            set { SetProperty(ref _userDropdownOpen, value); }
        }

        private void ExecuteProfileMenuSelectionCommand(string menuName)
        {
            _logger.Info("Action : " + menuName);
            // The dropdown closes before any action is taken, and an unrecognised menu name only
            // logs and closes it.
            UserDropdownOpen = false;

            switch (menuName)
            {
                case "UserSettings":
                    UserSettingVm.ShowUserSettings.Execute();
                    break;
                case "About":
                    AboutUSVM.ShowAboutUsView.Execute();
                    break;
                case "Exit":
                    Application.Current?.Shutdown();
                    break;
            }
        }
    }
}
