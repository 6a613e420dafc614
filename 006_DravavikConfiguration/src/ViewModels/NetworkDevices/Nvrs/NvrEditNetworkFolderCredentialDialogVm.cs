/*
 * View model for a dialog that replaces the username and password of one network-folder volume on
 * an NVR. LoadModel stores the NVR and volume, blanks both fields and records change-tracking
 * baselines. TestConnection sends the entered pair to the NVR service, and a successful result
 * enables Apply. SaveCreds then stores the pair through EditCredential and closes the dialog
 * through CancelCommand. Changing either field clears the success flag, so Apply needs a fresh
 * test.
 */
using System;
using System.Text;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    public class NvrEditNetworkFolderCredentialDialogVm : ChangeNotifier
    {
        private INvrService _nvrService;
        private Nvr _nvr;
        private Volume _volume;

        #region Private props
        private string _IpAddress;
        private string _UserName;
        private string _Password;
        private bool _ShowTestConnectionSuccessMsg;
        private bool _ShowTestConnectionErrorMsg;
        private string _ErrorMessage;
        #endregion Private props
        public NvrEditNetworkFolderCredentialDialogVm(INvrService nvrService)
        {
            _nvrService = nvrService;
        }

        /// <summary>
        /// Must run before either command: both read the NVR id and the volume root and id stored
        /// here.
        /// </summary>
        public void LoadModel(Nvr nvr, Volume volume)
        {
            ResetChangeStatus();
            _nvr = nvr;
            _volume = volume;

            IpAddress = _nvr?.EndPoint?.Host;
            // Fields always start empty, so existing credentials are never displayed and must be
            // typed again.
            UserName = "";
            Password = "";
            RegisterProp();
        }

        /// <summary>
        /// Captures the just-loaded values and registers checks that report each field as changed
        /// while it differs from its captured value.
        /// </summary>
        private void RegisterProp()
        {
            var currentUserName = UserName;
            RegisterProp(nameof(UserName), () => currentUserName != UserName);
            var currentPassword = Password;
            RegisterProp(nameof(Password), () => currentPassword != Password);
        }
        /// <summary>
        /// Builds the saved payload with the volume root as path. The password here is the plain
        /// Base64 of "user:pass" in UTF-8, for example "dXNlcjpwYXNz", with no "Basic " prefix,
        /// unlike the test payload.
        /// </summary>
        internal NetworkDriveTestConnectionPayload GetModel()
        {
            var AuthString = UserName + ":" + _Password;
            var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(AuthString));
            var model = new NetworkDriveTestConnectionPayload()
            {
                Credentials = new Credentials()
                {
                    Username = UserName,
                    Password = auth
                },
                Path = _volume.Root
            };
            return model;
        }

        public string IpAddress
        {
            get => _IpAddress;
            set
            {
                SetProperty(ref _IpAddress, value);
            }
        }

        public string UserName
        {
            get => _UserName;
            set
            {
                // Compared before SetProperty overwrites the field; only a real change drops a
                // passed test, and an error message already shown stays visible.
                if (_UserName != value) ShowTestConnectionSuccessMsg = false;
                SetProperty(ref _UserName, value);
            }
        }

        public string Password
        {
            get => _Password;
            set
            {
                if (_Password != value) ShowTestConnectionSuccessMsg = false;
                SetProperty(ref _Password, value);
            }
        }

        public bool ShowTestConnectionSuccessMsg
        {
            get => _ShowTestConnectionSuccessMsg;
            set
            {
                SetProperty(ref _ShowTestConnectionSuccessMsg, value);
            }
        }

        public bool ShowTestConnectionErrorMsg
        {
            get => _ShowTestConnectionErrorMsg;
            set
            {
                SetProperty(ref _ShowTestConnectionErrorMsg, value);
            }
        }

        public string ErrorMessage
        {
            get => _ErrorMessage;
            set
            {
                SetProperty(ref _ErrorMessage, value);
            }
        }
        public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Each read of this property builds a new command whose state follows the two fields and
        /// the success flag.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                return new DelegateCommand(SaveCreds, CanExecuteApply)
                    .ObservesProperty(() => UserName)
                    .ObservesProperty(() => Password)
                    .ObservesProperty(() => ShowTestConnectionSuccessMsg);
            }
        }

        /// <summary>
        /// Apply needs a passed test plus the same field checks as the test command.
        /// </summary>
        private bool CanExecuteApply()
        {
            return ShowTestConnectionSuccessMsg && CanExecuteTestConnection();
        }

        private ICommand _TestConnectionCommand;
        /// <summary>
        /// Observes only the two fields, so its enabled state changes as text is typed, not when a
        /// test finishes.
        /// </summary>
        public ICommand TestConnectionCommand => _TestConnectionCommand ?? (_TestConnectionCommand = new DelegateCommand(TestConnection, CanExecuteTestConnection)
            .ObservesProperty(() => UserName)
            .ObservesProperty(() => Password));

        private async void TestConnection()
        {
            try
            {
                var AuthString = UserName + ":" + Password;
                // The test sends "Basic " followed by the Base64 of "user:pass", e.g. "Basic
                // dXNlcjpwYXNz".
                var auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(AuthString));
                var payload = new NetworkDriveTestConnectionPayload()
                {
                    Path = _volume.Root,
                    Credentials = new Credentials
                    {
                        Username = UserName,
                        Password = auth
                    }
                };
                ShowProgressSpinner();
                var response = await _nvrService.TestConnection(payload, _nvr.Id);
                HideProgressSpinner();
                // Only the error part decides the outcome; a response without an error, including
                // a null response, is treated as success.
                if (response?.Error != null)
                {
                    ShowTestConnectionSuccessMsg = false;
                    ShowTestConnectionErrorMsg = true;
                    ErrorMessage = response.Error.Message;
                }
                else
                {
                    ShowTestConnectionSuccessMsg = true;
                    ShowTestConnectionErrorMsg = false;
                }
            }
            catch (Exception ex)
            {
                HideProgressSpinner();
                ShowTestConnectionSuccessMsg = false;
                ShowTestConnectionErrorMsg = true;
                ErrorMessage = ex.Message;
            }
        }
        /// <summary>
        /// Both fields must hold non-whitespace text; the extra IsValidPathFormat call is applied
        /// to the username.
        /// </summary>
        private bool CanExecuteTestConnection()
        {
            return !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password) && IsValidPathFormat(UserName);
        }

        /// <summary>
        /// Accepts any string that is not null, empty or whitespace.
        /// </summary>
        private bool IsValidPathFormat(string path)
        {
            return !string.IsNullOrWhiteSpace(path);
        }
        /// <summary>
        /// Saves the credentials from GetModel; a null error from the service closes the dialog,
        /// while an error model or exception shows its message and drops the success flag,
        /// disabling Apply.
        /// </summary>
        private async void SaveCreds()
        {
            try
            {
                ShowProgressSpinner();
                var model = GetModel();
                var error = await _nvrService.EditCredential(model, _nvr.Id, _volume.VolumeId.GetValueOrDefault());
                HideProgressSpinner();
                if (error == null)
                {
                    CancelCommand.Execute(this);
                }
                else
                {
                    ShowTestConnectionErrorMsg = true;
                    ShowTestConnectionSuccessMsg = false;
                    ErrorMessage = error.Message;
                }
            }
            catch (Exception ex)
            {
                HideProgressSpinner();
                ShowTestConnectionErrorMsg = true;
                ShowTestConnectionSuccessMsg = false;
                ErrorMessage = ex.Message;
            }

        }
    }
}
