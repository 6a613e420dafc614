/*
 * Edits three video display options in a client settings dialog. The constructor copies the saved
 * values from the Mini AppSettings into its fields and pushes them to the user settings service.
 * OK writes the edited fields back, updates the user settings service and saves both stores, while
 * Cancel restores the fields from AppSettings. OK is enabled only while some field differs from
 * its saved value, and each property assignment re-checks that.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Mini.Helpers;

namespace Dravavik.Mini.ViewModels
{
    public class UserSettingVm : LocaleVm
    {
        private IUserSettingsService _userSettingsService;
        private Services.IAppSettingsProvider _appSettingsProvider;
        private readonly Common.UI.Contracts.IDialogService _dialogService;
        /// <summary>
        /// A single DialogVm built in the constructor is reused for every show, and
        /// OnDialogPropertyChanged depends on it existing.
        /// </summary>
        private DialogVm _dialogVm;
        private DelegateCommand _showUserSettings;

        public DelegateCommand ShowUserSettings
            => _showUserSettings ?? (_showUserSettings = new DelegateCommand(ExecuteShowUserSettings));
        private ICommand _okDialogCommand;
        public ICommand OkDialogCommand => _okDialogCommand ?? (_okDialogCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand));

        private ICommand _closeDialogCommand;
        public ICommand CloseDialogCommand => _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand<string>(ExecuteCloseCommand, CanExecuteCloseCommand));

        private bool _keepVideoAspectRatio;

        public bool KeepVideoAspectRatio
        {
            get => _keepVideoAspectRatio;
            set
            {
                SetProperty(ref _keepVideoAspectRatio, value);
                // This runs even when SetProperty saw no change, so button states refresh on every
                // assignment.
                OnDialogPropertyChanged();
            }
        }

        private bool _showThumbnailImageOnTimeline;

        public bool ShowThumbnailImageOnTimeline
        {
            get => _showThumbnailImageOnTimeline;
            set
            {
                SetProperty(ref _showThumbnailImageOnTimeline, value);
                OnDialogPropertyChanged();
            }
        }

        private bool _showVideoInfoIcon;

        public bool ShowVideoInfoIcon
        {
            get => _showVideoInfoIcon;
            set
            {
                SetProperty(ref _showVideoInfoIcon, value);
                OnDialogPropertyChanged();
            }
        }

        /// <summary>
        /// Asks both dialog buttons to re-query CanExecute; the as-casts leave a command of any
        /// other type without notification.
        /// </summary>
        private void OnDialogPropertyChanged()
        {
            (_dialogVm.OkCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            (_dialogVm.CancelCommand as DelegateCommand<string>)?.RaiseCanExecuteChanged();
        }

        private void ExecuteCloseCommand(string obj)
        {
            // Only the dialog control's own parameter, matched case-insensitively, closes the
            // dialog; any other parameter keeps it open but still reverts the edits below.
            if (!string.IsNullOrWhiteSpace(obj) &&
                string.Equals(obj, ParameterKeys.DialogControl, global::System.StringComparison.OrdinalIgnoreCase))
            {
                _dialogService.HideDialog(_dialogVm);
            }

            // Reverts each field to its saved value, or to false when AppSettings is null; for
            // example, a saved KeepAspectRatio of true that the user cleared becomes true again
            // and OK disables.
            KeepVideoAspectRatio = _appSettingsProvider.AppSettings?.KeepAspectRatio ?? false;
            ShowThumbnailImageOnTimeline = _appSettingsProvider.AppSettings?.ShowThumbnailImage ?? false;
            ShowVideoInfoIcon = _appSettingsProvider.AppSettings?.ShowVideoInfoIcon ?? false;
            OnDialogPropertyChanged();
        }

        private void ExecuteOkCommand()
        {
            // The provider's AppSettings object is changed in place, so it must not be null here;
            // the dialog stays open after OK.
            var appSettings = _appSettingsProvider.AppSettings;
            appSettings.KeepAspectRatio = _keepVideoAspectRatio;
            appSettings.ShowThumbnailImage = _showThumbnailImageOnTimeline;
            appSettings.ShowVideoInfoIcon = _showVideoInfoIcon;
            // The user settings service is updated and saved before AppSettings.json is written,
            // and the final refresh disables OK because the fields now match.
            ApplySettings();
            _appSettingsProvider.SaveSettings();
            OnDialogPropertyChanged();
        }

        private void ExecuteShowUserSettings()
        {
            _dialogVm.Content = this;
            _dialogService.ShowDialog(_dialogVm);
        }

        private bool CanExecuteCloseCommand(string param)
        {
            // A close request from the dialog control is always allowed; other callers may cancel
            // only when there is something to revert.
            if (!string.IsNullOrWhiteSpace(param) &&
                string.Equals(param, ParameterKeys.DialogControl,
                    global::System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return _appSettingsProvider.AppSettings.KeepAspectRatio != _keepVideoAspectRatio ||
                   _appSettingsProvider.AppSettings.ShowThumbnailImage != _showThumbnailImageOnTimeline ||
                   _appSettingsProvider.AppSettings.ShowVideoInfoIcon != _showVideoInfoIcon;
        }

        private bool CanExecuteOkCommand()
        {
            // True when at least one field differs from AppSettings, e.g. ShowVideoInfoIcon saved
            // as false but now true.
            return _appSettingsProvider.AppSettings.KeepAspectRatio != _keepVideoAspectRatio ||
                   _appSettingsProvider.AppSettings.ShowThumbnailImage != _showThumbnailImageOnTimeline ||
                   _appSettingsProvider.AppSettings.ShowVideoInfoIcon != _showVideoInfoIcon;
        }

        public UserSettingVm(Common.UI.Contracts.IDialogService dialogService, Services.IAppSettingsProvider appSettingsProvider, IUserSettingsService userSettingsService)
        {
            _dialogService = dialogService;
            _appSettingsProvider = appSettingsProvider;
            // Fields are set directly because the property setters call OnDialogPropertyChanged,
            // which reads _dialogVm before it is created; AppSettings must already be loaded at
            // this point.
            _keepVideoAspectRatio = _appSettingsProvider.AppSettings.KeepAspectRatio;
            _showThumbnailImageOnTimeline = _appSettingsProvider.AppSettings.ShowThumbnailImage;
            _showVideoInfoIcon = _appSettingsProvider.AppSettings.ShowVideoInfoIcon;
            _userSettingsService = userSettingsService;
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 200, 0, 0),
                Width = 600,
                Height = 350,
                ShowHeader = true,
                Header = "client_settings",
                CancelCommand = CloseDialogCommand,
                OkCommand = OkDialogCommand,
            };
            // Pushes the loaded values into the user settings service at startup, so it matches
            // AppSettings before the dialog is ever opened.
            ApplySettings();
        }

        private void ApplySettings()
        {
            // RemoteSettings and its Bag are created when missing; the aspect-ratio and thumbnail
            // flags go to the remote bag, the info icon flag goes to LocalSettings as it stands,
            // and SaveUserSettings then persists the result.
            _userSettingsService.UserSettings.RemoteSettings ??= new RemoteSettings();
            _userSettingsService.UserSettings.RemoteSettings.Bag ??= new SettingsBag();
            _userSettingsService.UserSettings.RemoteSettings.Bag.KeepVideoAspectRatio = _keepVideoAspectRatio;
            _userSettingsService.UserSettings.RemoteSettings.Bag.ShowThumbnail =
                _showThumbnailImageOnTimeline;
            _userSettingsService.UserSettings.LocalSettings.ShowVideoInfoIcon = _showVideoInfoIcon;
            _userSettingsService.SaveUserSettings();
        }
    }
}
