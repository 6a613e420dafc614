using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Prism.Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class AboutUSVm : LocaleVm
    {
        #region Variables
        private readonly ISystemLogger _logger;
        private readonly IDialogService _dialogService;
        private readonly DialogVm _dialogVm;
        private readonly DialogVm _dialogVm2;
        private readonly IDisposable _subscription;
        private readonly IAppConfigService _appConfigService;

        private string _appServerVersion;
        private string _clientVersion;
        private string _playerVersion;
        private string _dravavikVersion;
        /// <summary>
        /// Shows N/A until DravavikID is assigned; nothing in this class assigns it.
        /// </summary>
        private string _dravavikId = "N/A";
        private string _activationKey;
        private int _selectedTabIndex = 0;
        private DelegateCommand _showAboutUsView;
        #endregion

        public string NavigationURI
        {
            get
            {
                var navigationURI = $"http://{GlobalState.LoggedInServer}/DownloadInstall.html";
                return navigationURI;
            }
        }

        public string AppServerVersion
        {
            get { return _appServerVersion; }
            set { SetProperty(ref _appServerVersion, value); }
        }

        public string ClientVersion
        {
            get { return _clientVersion; }
            set { SetProperty(ref _clientVersion, value); }
        }

        public string PlayerVersion
        {
            get { return _playerVersion; }
            set { SetProperty(ref _playerVersion, value); }
        }
            
        public string DravavikID
        {
            get { return _dravavikId; }
            set { SetProperty(ref _dravavikId, value); }
        }

        public string ServerUrl => _appConfigService.ServerUrl;

        public string DravavikVersion
        {
            get { return _dravavikVersion; }
            set { SetProperty(ref _dravavikVersion, value); }
        }

        public string ActivationKey
        {
            get { return _activationKey; }
            set { SetProperty(ref _activationKey, value); }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                SetProperty(ref _selectedTabIndex, value);
            }
        }

        /// <summary>
        /// Created on first read and then reused, so every binding gets the same command instance.
        /// </summary>
        public DelegateCommand ShowAboutUsView => _showAboutUsView ?? (_showAboutUsView = new DelegateCommand(ExecuteAboutUsView));

        public AboutUSVm(IDialogService dialogService,
            IAuthService authService,
            IAppVersionHandler appVersionHandler,
            ILoggerFactory loggerFactory,
            ILicenseService licenseService,
            IAppConfigService appConfigService)
        {
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
            _dialogService = dialogService;
            _authService = authService;
            _appConfigService = appConfigService;

            // Only a false status acts and true pushes are ignored; the handle is kept so Dispose
            // can end this subscription.
            _subscription = _authService.LoginStatusStream.Subscribe(v => {
                if (!v)
                {
                    DoLogout();
                }
            });

            // The dialog's Content is only set when ShowAboutUsView runs, and its cancel button
            // goes through CloseDialogCommand, which hides this dialog.
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 500,
                Height = 530,
                ShowHeader = true,
                Header = "about_dravavik",
                CancelCommand = CloseDialogCommand
            };


            var copyrightInfoVm = new CopyrightInfoVm
            {
                Content = "Loading copyright information"
            };

            copyrightInfoVm.OnAction += _unsavedChangesVm_OnAction;

            _dialogVm2 = new DialogVm
            {
                Margin = new Thickness(0, 150, 0, 0),
                Width = 700,
                Height = 450,
                ShowHeader = true,
                Header = "Copyright",
                CancelCommand = copyrightInfoVm.CancelDialogCommand,
                OkCommand = copyrightInfoVm.CancelDialogCommand,
                Content = copyrightInfoVm
            };

            SubscribeLocaleChange();

            // A null license or a null SerialNumber falls back to the fixed literal, so this
            // handler never assigns null to ActivationKey.
            licenseService.LicenseInfoStream.Subscribe(v => {
                ActivationKey = v?.SerialNumber ?? "026ZA-QAFLF";
            });

            // Reads the file version of the currently executing assembly, that is, the
            // bootstrapper's own file.
            var clientVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            ClientVersion = clientVersionInfo.FileVersion;

            // The player library is looked up in the process's current working directory, not next
            // to the assembly; a null or empty version string is replaced with 1.0.
            var playerInfo = FileVersionInfo.GetVersionInfo(
                $"{Environment.CurrentDirectory}\\valnebexPlayerWinCoreLib.dll");
            PlayerVersion = playerInfo.FileVersion;
            if (string.IsNullOrEmpty(PlayerVersion))
            {
                PlayerVersion = "1.0";
            }

            appVersionHandler.AppServerInfoStream.Subscribe(appServerInfo => {
                // Only VmsVersion is null-checked here, and SystemVersion is read in the same
                // branch; each Version is formatted as Major.Minor.Build.Revision, for example
                // 5.2.10.0.
                if (appServerInfo?.VmsVersion != null)
                {
                    AppServerVersion =
                        $"{appServerInfo.SystemVersion.Major}.{appServerInfo.SystemVersion.Minor}.{appServerInfo.SystemVersion.Build}.{appServerInfo.SystemVersion.Revision}";
                    DravavikVersion =
                        $"{appServerInfo.VmsVersion.Major}.{appServerInfo.VmsVersion.Minor}.{appServerInfo.VmsVersion.Build}.{appServerInfo.VmsVersion.Revision}";
                    // Runs on every push that carries a VmsVersion, so the version block can
                    // appear in the log more than once.
                    LogAppVersion(ClientVersion, AppServerVersion, DravavikVersion, PlayerVersion, _appConfigService.ServerUrl, _appConfigService.WebSocketUrl);
                }
                else
                {
                    // A null info or a null VmsVersion clears both server-side versions to empty
                    // strings and skips logging.
                    AppServerVersion = string.Empty;
                    DravavikVersion = string.Empty;
                }
            });
        }

        /// <summary>
        /// Writes one block framed by star lines, with one line per value in a fixed order.
        /// </summary>
        private void LogAppVersion(string clientVersion, string appVersion, string dravavikVersion, string playerVersion, string serverUrl, string websocketUrl)
        {
            _logger.Info("******************************************************");
            _logger.Info(" Client Version : " + clientVersion);
            _logger.Info(" App Version : " + appVersion);
            _logger.Info(" Dravavik Version : " + dravavikVersion);
            _logger.Info(" Player Version : " + playerVersion);
            _logger.Info(" Server Url : " + serverUrl);
            _logger.Info(" Websocket Url : " + websocketUrl);
            _logger.Info("******************************************************");
        }

        private void _unsavedChangesVm_OnAction(object sender, EventArgs e)
        {
            _dialogService.HideDialog(_dialogVm2);
        }

        /// <summary>
        /// Releases the login-status subscription before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            _subscription?.Dispose();
            base.Dispose();
        }

        private void DoLogout()
        {
            _dialogService?.HideDialog(_dialogVm2);
            _dialogService?.HideDialog(_dialogVm);
        }

        private void V_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                (_dialogVm.OkCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ExecuteAboutUsView()
        {
            // Content is reassigned on each open, so the dialog always renders this instance.
            _dialogVm.Content = this;
            _dialogService.ShowDialog(_dialogVm);
        }

        ICommand _closeDialogCommand;
        public ICommand CloseDialogCommand => _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCommand));
        private void ExecuteCommand()
        {
            _dialogService.HideDialog(_dialogVm);
        }

        ICommand _copyToClipboardCommand;

        /// <summary>
        /// Any exception from the clipboard call is caught and logged, so the command never throws
        /// to the UI.
        /// </summary>
        private void CopyActivationKeyToClipboard()
        {
            try
            {
                Clipboard.SetDataObject(ActivationKey);
            }
            catch (Exception ex)
            {
                _logger.Error("Clipboard operation failed...", ex);
            }
        }

        public ICommand CopyToClipboardCommand => _copyToClipboardCommand ?? (_copyToClipboardCommand = new DelegateCommand(CopyActivationKeyToClipboard));

        ICommand _openCopyrightWindowCommand;

        private void OpenCopyrightWindow()
        {
            _dialogService.ShowDialog(_dialogVm2);
        }

        public ICommand OpenCopyrightWindowCommand => _openCopyrightWindowCommand ?? (_openCopyrightWindowCommand = new DelegateCommand(OpenCopyrightWindow));
    }
}
