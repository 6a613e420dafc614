using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using static Dravavik.Common.Modules;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class AboutUSVm : LocaleVm
    {
        private readonly ISystemLogger _logger;
        private readonly IDialogService _dialogService;
        private readonly DialogVm _dialogVm;
        private readonly DialogVm _copyrightDialogVm;
        private readonly IDisposable _subscription;
        private readonly IAppConfigService _appConfigService;
        private readonly IErrorReporter _errorReporter;
        private readonly IFileService _fileService;
        /// <summary>
        /// Guards ExecuteReportErrorCommand against a second run while logs are being collected; it
        /// is set after the folder is chosen and cleared in the finally block.
        /// </summary>
        private bool _logCollectionInProgress = false;

        /// <summary>
        /// The address is rebuilt from GlobalState.LoggedInServer on every read, so it follows the
        /// current server, but no change notification is raised when that server changes.
        /// </summary>
        public string NavigationURI { get => $"http://{GlobalState.LoggedInServer}/DownloadInstall.html"; }

        public string UserManualURI { get => "https://manuals.example/Product%20Resources/Dravavik-User-Guide.pdf"; }

        #region Properties
        private string _appServerVersion;
        private string _clientVersion;
        private string _playerVersion;
        private string _dravavikId = "N/A";
        private string _dravavikVersion;
        private string _activationKey;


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

        /// <summary>
        /// Reads straight through to the config service on each get and never raises
        /// PropertyChanged.
        /// </summary>
        public string ServerUrl
        {
            get { return _appConfigService.ServerUrl; }
        }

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


        #endregion


        #region Constructor
        public AboutUSVm(IDialogService dialogService,
                         IAuthService authService,
                         IAppVersionHandler appVersionHandler,
                         ILoggerFactory loggerFactory,
                         ILicenseService licenseService,
                         IAppConfigService appConfigService,
                         ISystemInfra systemInfra,
                         IErrorReporter errorReporter,
                         IFileService fileService)
        {
            _logger = loggerFactory.GetSystemLogger(ShellModule);
            _dialogService = dialogService;
            _authService = authService;
            _appConfigService = appConfigService;
            _errorReporter = errorReporter;
            _fileService = fileService;

            _subscription = _authService.LoginStatusStream.Subscribe(v =>
            {
                if (!v)
                {
                    DoLogout();
                }
            });

            // This is the main About dialog; its Content is assigned to this view model only when
            // ExecuteAboutUsView shows it.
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
            copyrightInfoVm.Load();

            copyrightInfoVm.OnAction += CopyrightInfoVm_OnAction;

            _copyrightDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 150, 0, 0),
                Width = 650,
                Height = 450,
                ShowHeader = true,
                Header = "Copyright",
                CancelCommand = copyrightInfoVm.CancelDialogCommand,
                OkCommand = copyrightInfoVm.CancelDialogCommand,
                Content = copyrightInfoVm        
            };

            SubscribeLocaleChange();

            licenseService.LicenseInfoStream.Subscribe(v =>
            {
                // A null license info or a null serial number both fall back to the placeholder
                // key.
                ActivationKey = v?.SerialNumber ?? "XXXXX-XXXXX";
            });

            // The client version is the file version of the executing assembly.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            ClientVersion = info.FileVersion;
            // The player version is read from a DLL resolved against the process's current
            // directory, not the assembly's folder, so it depends on where the process was
            // started.
            PlayerVersion = FileVersionInfo.GetVersionInfo(Environment.CurrentDirectory + "\\valnebexPlayerWinCoreLib.dll").FileVersion;

            // A null or empty file version falls back to "1.0".
            if (string.IsNullOrEmpty(PlayerVersion))
            {
                PlayerVersion = "1.0";
            }

            
            // A null client id shows as "N/A", which matches the field's initial value.
            var dravavikId = systemInfra.DravavikClientId?.ToString() ?? "N/A";
            DravavikID = dravavikId;
            DravavikID = dravavikId;

            appVersionHandler.AppServerInfoStream.Subscribe(appServerInfo =>
            {
                if (appServerInfo?.VmsVersion != null)
                {
                    AppServerVersion = $"{appServerInfo.SystemVersion.Major}.{appServerInfo.SystemVersion.Minor}.{appServerInfo.SystemVersion.Build}.{appServerInfo.SystemVersion.Revision}";
                    DravavikVersion = $"{appServerInfo.VmsVersion.Major}.{appServerInfo.VmsVersion.Minor}.{appServerInfo.VmsVersion.Build}.{appServerInfo.VmsVersion.Revision}";

                    LogAppVersion(ClientVersion, AppServerVersion, DravavikVersion, PlayerVersion, _appConfigService.ServerUrl, _appConfigService.WebSocketUrl);
                }
                else
                {
                    // Info with no VmsVersion clears both server-side version strings, while the
                    // client and player versions are kept.
                    AppServerVersion = string.Empty;
                    DravavikVersion = string.Empty;
                }
            });
        }
        #endregion Constructor

        /// <summary>
        /// Writes the versions and URLs as a block of Info lines framed by star separator lines, so
        /// they stand out in the system log.
        /// </summary>
        private void LogAppVersion(string clientVersion, string appVersion, string dravavikVersion, string playerVersion, 
                                   string serverUrl, string websocketUrl)
        {
            _logger.Info($"******************************************************");
            _logger.Info($" Client Version : {clientVersion}");
            _logger.Info($" App Version : {appVersion}");
            _logger.Info($" Dravavik Version : {dravavikVersion}");
            _logger.Info($" Player Version : {playerVersion}");
            _logger.Info($" Server Url : {serverUrl}");
            _logger.Info($" Websocket Url : {websocketUrl}");
            _logger.Info($"******************************************************");
        }

        private void CopyrightInfoVm_OnAction(object sender, EventArgs e)
        {
            _dialogService.HideDialog(_copyrightDialogVm);
        }


        public override void Dispose()
        {
            _subscription?.Dispose();

            base.Dispose();
        }

        private void DoLogout()
        {
            _dialogService?.HideDialog(_copyrightDialogVm);
            _dialogService?.HideDialog(_dialogVm);
        }

        /// <summary>
        /// Asks the main dialog's OkCommand to re-evaluate CanExecute; it does nothing when
        /// OkCommand is unset or is not a DelegateCommand.
        /// </summary>
        private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ((_dialogVm.OkCommand as DelegateCommand))?.RaiseCanExecuteChanged();
        }

        #region Interface Properties
        private int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get
            {
                return this._selectedTabIndex;
            }
            set
            {
                SetProperty(ref this._selectedTabIndex, value);
            }
        }

        private DelegateCommand _showAboutUsViewCommand;
        /// <summary>
        /// Each command is created on first access and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        public DelegateCommand ShowAboutUsView => _showAboutUsViewCommand ?? (_showAboutUsViewCommand = new DelegateCommand(ExecuteAboutUsView));

        private void ExecuteAboutUsView()
        {
            // The content is set just before showing, so the dialog always renders this view
            // model.
            _dialogVm.Content = this;
            _dialogService.ShowDialog(_dialogVm);
        }

        private ICommand _closeDialogCommand;

        public ICommand CloseDialogCommand => _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCommand));

        private void ExecuteCommand()
        {
            _dialogService.HideDialog(_dialogVm);
        }

        private ICommand _copyToClipboardCommand;

        public ICommand CopyToClipboardCommand => _copyToClipboardCommand ?? (_copyToClipboardCommand = new DelegateCommand(CopyActivationKeyToClipboard));

        /// <summary>
        /// Clipboard.SetDataObject can throw when the clipboard is held by another process; the
        /// error is logged and swallowed so the command never crashes the UI.
        /// </summary>
        private void CopyActivationKeyToClipboard()
        {
            try
            {
                Clipboard.SetDataObject(ActivationKey);
            }
            catch (Exception e)
            {
                _logger.Error($"Clipboard operation failed...", e);
            }
        }

        private ICommand _openCopyrightWindowCommand;

        public ICommand OpenCopyrightWindowCommand => _openCopyrightWindowCommand ?? (_openCopyrightWindowCommand = new DelegateCommand(OpenCopyrightWindow));

        private void OpenCopyrightWindow()
        {
            _dialogService.ShowDialog(_copyrightDialogVm);
        }


        private ICommand _reportErrorCommand;

        /// <summary>
        /// CanExecute is false while ShowSpinner is true, and ObservesProperty re-raises
        /// CanExecuteChanged whenever ShowSpinner changes, so the button is disabled during
        /// collection.
        /// </summary>
        public ICommand ReportErrorCommand => _reportErrorCommand ?? (_reportErrorCommand = new DelegateCommand(ExecuteReportErrorCommand,
                                                                                                                () => { return !ShowSpinner; })
                                                                                                                .ObservesProperty(() => ShowSpinner));

        /// <summary>
        /// This is an async void command handler, so every exception is caught here; nothing
        /// propagates to the caller.
        /// </summary>
        private async void ExecuteReportErrorCommand()
        {
            try
            {
                // This is a second guard alongside CanExecute, in case the command is invoked
                // directly while a collection is running.
                if (_logCollectionInProgress)
                {
                    return;
                }

                // The folder is chosen before the spinner appears; if this throws, the catch logs
                // it and the finally block still resets the flag and hides the spinner.
                var path = _fileService.GetFolderPath();

                ShowProgressSpinner();
                _logCollectionInProgress = true;

                // Log collection runs on a thread-pool thread so the UI stays responsive, and the
                // continuation resumes on the calling context.
                await Task.Run(() =>
                {
                    _errorReporter.CollectLogs(path);
                });
            }
            catch(Exception e)
            {
                _logger.Error($"Log Extraction failed...", e);
            }
            finally
            {
                // The flag and spinner are reset whether collection succeeded, failed, or threw
                // while choosing the folder.
                _logCollectionInProgress = false;
                HideProgressSpinner();
            }
        }

        #endregion
    }
}
