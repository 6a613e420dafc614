/*
 * View model for a dialog that re-enters the storage credentials of one NVR volume, either
 * S3-style cloud keys or a username and password for a network folder. LoadModel must run first:
 * it fixes the mode from the volume, pre-fills what can be shown, and records baselines for change
 * tracking. The user then runs TestConnection, which sends the entered values to the NVR service.
 * Only a successful test enables Apply, which saves them through EditCredential and closes the
 * dialog by running CancelCommand. Editing any credential clears the test outcome, so a changed
 * value must be tested again before it can be saved.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    public class NvrEditNetworkCloudCredentialDialogVm : ChangeNotifier
    {
        private INvrService _nvrService;
        private Nvr _nvr;
        private Volume _volume;

        #region Private props
        private string _IpAddress;
        private bool _IsCloud;
        private string _UserName;
        private string _Password;
        private string _BucketName;
        private string _AccessKey;
        private string _SecretAccessKey;
        private bool _ShowTestConnectionSuccessMsg;
        private bool _ShowTestConnectionErrorMsg;
        private string _ErrorMessage;
        #endregion Private props
        public NvrEditNetworkCloudCredentialDialogVm(INvrService nvrService)
        {
            _nvrService = nvrService;
        }

        /// <summary>
        /// Takes the NVR and volume whose credentials are edited; both are kept for the later test
        /// and save calls, which read the NVR id and the volume's id, root and extra data.
        /// </summary>
        public void LoadModel(Nvr nvr, Volume volume)
        {
            ClearRegistries();
            ResetChangeStatus();
            _nvr = nvr;
            _volume = volume;
            // The volume's cloud flag fixes the mode for the dialog's whole session: it picks
            // which fields are filled, which payload GetModelCloud or GetModel builds, and which
            // branch both commands take.
            IsCloud = _volume.IsCloud;
            IpAddress = _nvr?.EndPoint?.Host;

            if (IsCloud)
            {
                // The stored connection data is a JSON string; only the bucket name is taken from
                // it to pre-fill the form.
                var cloudDetails = JsonConvert.DeserializeObject<CloudConnectionData>(_volume.StorageExtraData.CloudConnectionData);
                BucketName = cloudDetails.S3BucketName;
                // The access key and secret are never pre-filled, so a cloud edit always needs
                // both keys typed again.
                AccessKey = string.Empty;
                SecretAccessKey = string.Empty;
            }
            else
            {
                UserName = string.Empty;
                Password = string.Empty;
            }

            // The credential setters above already cleared both flags; clearing them here as well
            // leaves a fresh dialog with no test message, whichever branch ran.
            ShowTestConnectionErrorMsg = false;
            ShowTestConnectionSuccessMsg = false;
            // Runs last so each baseline captured by RegisterProp is the value just loaded rather
            // than one left over from an earlier load.
            RegisterProp();
        }

        /// <summary>
        /// Captures each credential's current value in a local and registers a check that reports
        /// the property as changed while it differs from that captured value.
        /// </summary>
        private void RegisterProp()
        {
            var currentUserName = UserName;
            RegisterProp(nameof(UserName), () => currentUserName != UserName);
            var currentPassword = Password;
            RegisterProp(nameof(Password), () => currentPassword != Password);
            var currentBucketName = BucketName;
            RegisterProp(nameof(BucketName), () => currentBucketName != BucketName);
            var currentAccessKey = AccessKey;
            RegisterProp(nameof(AccessKey), () => currentAccessKey != AccessKey);
            var currentSecretAccessKey = SecretAccessKey;
            RegisterProp(nameof(SecretAccessKey), () => currentSecretAccessKey != SecretAccessKey);
        }

        public string IpAddress
        {
            get => _IpAddress;
            set
            {
                SetProperty(ref _IpAddress, value);
            }
        }

        public bool IsCloud
        {
            get => _IsCloud;
            set
            {
                SetProperty(ref _IsCloud, value);
            }
        }

        public string UserName
        {
            get => _UserName;
            set
            {
                SetProperty(ref _UserName, value);
                // Any edit to a credential discards the last test result, which also disables
                // Apply until the new value has been tested.
                ShowTestConnectionSuccessMsg = ShowTestConnectionErrorMsg = false;
            }
        }

        public string Password
        {
            get => _Password;
            set
            {
                SetProperty(ref _Password, value);
                ShowTestConnectionSuccessMsg = ShowTestConnectionErrorMsg = false;
            }
        }

        public string BucketName
        {
            get => _BucketName;
            set
            {
                SetProperty(ref _BucketName, value);
                ShowTestConnectionSuccessMsg = ShowTestConnectionErrorMsg = false;
            }
        }

        public string AccessKey
        {
            get => _AccessKey;
            set
            {
                SetProperty(ref _AccessKey, value);
                ShowTestConnectionSuccessMsg = ShowTestConnectionErrorMsg = false;
            }
        }

        public string SecretAccessKey
        {
            get => _SecretAccessKey;
            set
            {
                SetProperty(ref _SecretAccessKey, value);
                ShowTestConnectionSuccessMsg = ShowTestConnectionErrorMsg = false;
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

        public DelegateCommand applyCommand;
        /// <summary>
        /// Built once on first read; the observed properties re-evaluate CanExecuteApply, so the
        /// button follows both the entered text and the test and spinner state.
        /// </summary>
        public DelegateCommand ApplyCommand =>
            applyCommand ?? (applyCommand = new DelegateCommand(ExecuteApplyCommand, CanExecuteApply)
            .ObservesProperty(() => BucketName)
            .ObservesProperty(() => AccessKey)
            .ObservesProperty(() => SecretAccessKey)
            .ObservesProperty(() => UserName)
            .ObservesProperty(() => Password)
            .ObservesProperty(() => ShowTestConnectionSuccessMsg)
            .ObservesProperty(() => ShowSpinner));

        /// <summary>
        /// Apply needs no call in progress, a passed test, and a complete set of fields: bucket,
        /// access key and secret in cloud mode, or username and password. The second check does not
        /// look at IsCloud.
        /// </summary>
        private bool CanExecuteApply()
        {
            var canExecuteCloud = IsCloud && !string.IsNullOrWhiteSpace(BucketName) && !string.IsNullOrWhiteSpace(AccessKey) && !string.IsNullOrWhiteSpace(SecretAccessKey);
            var canExecuteNFS = !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password);
            return !ShowSpinner && ShowTestConnectionSuccessMsg && (canExecuteCloud || canExecuteNFS);
        }
        /// <summary>
        /// On success the dialog closes; otherwise the error is shown through the same flags and
        /// message that the test uses, and the success flag is dropped so Apply is disabled again.
        /// </summary>
        private async void ExecuteApplyCommand()
        {
            try
            {
                ShowProgressSpinner();
                ErrorModel result;
                if (IsCloud)
                {
                    var model = GetModelCloud();
                    // A volume without an id sends 0, the default of the nullable id.
                    result = await _nvrService.EditCredential(model, _nvr.Id, _volume.VolumeId.GetValueOrDefault());
                }
                else
                {
                    var model = GetModel();
                    result = await _nvrService.EditCredential(model, _nvr.Id, _volume.VolumeId.GetValueOrDefault());
                }

                HideProgressSpinner();
                // EditCredential signals success by returning no error model.
                if (result == null)
                {
                    CancelCommand.Execute(this);
                }
                else
                {
                    ShowTestConnectionErrorMsg = true;
                    ShowTestConnectionSuccessMsg = false;
                    ErrorMessage = result.Message;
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

        private ICommand _TestConnectionCommand;
        /// <summary>
        /// Cached like ApplyCommand and observing the same properties, so the test button switches
        /// off while a call runs and after a success, then comes back once a field is edited.
        /// </summary>
        public ICommand TestConnectionCommand => _TestConnectionCommand ?? (_TestConnectionCommand = new DelegateCommand(TestConnection, CanExecuteTestConnection)
            .ObservesProperty(() => BucketName)
            .ObservesProperty(() => AccessKey)
            .ObservesProperty(() => UserName)
            .ObservesProperty(() => Password)
            .ObservesProperty(() => SecretAccessKey)
            .ObservesProperty(() => ShowTestConnectionSuccessMsg)
            .ObservesProperty(() => ShowSpinner));

        private bool CanExecuteTestConnection()
        {
            var canExecuteCloud = IsCloud && !string.IsNullOrWhiteSpace(BucketName) && !string.IsNullOrWhiteSpace(AccessKey) && !string.IsNullOrWhiteSpace(SecretAccessKey);
            var canExecuteNFS = !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password);
            // The test is refused while a success is showing, which stops a second test until
            // something changes.
            return (canExecuteCloud || canExecuteNFS) && !ShowTestConnectionSuccessMsg && !ShowSpinner;
        }
        private async void TestConnection()
        {
            try
            {
                // Clearing both flags before the call removes any message from the previous
                // attempt while the new one runs.
                ShowTestConnectionSuccessMsg = ShowTestConnectionErrorMsg = false;
                ShowProgressSpinner();
                ResponseModel<string, ErrorModel> response;
                if (IsCloud)
                {
                    var payload = GetModelCloud();
                    response = await _nvrService.TestConnection(payload, _nvr.Id);
                }
                else
                {
                    var payload = GetModel();
                    response = await _nvrService.TestConnection(payload, _nvr.Id);
                }

                HideProgressSpinner();
                // Success is any non-null result other than "false", compared case-insensitively:
                // "False" or "FALSE" fail, while "true" or any other text passes. A null response
                // or null result counts as failure.
                if (response?.Result != null && response.Result.ToUpperInvariant() != "false".ToUpperInvariant())
                {
                    ShowTestConnectionSuccessMsg = true;
                    ShowTestConnectionErrorMsg = false;
                }
                else
                {
                    ShowTestConnectionSuccessMsg = false;
                    ShowTestConnectionErrorMsg = true;
                    // The message prefers the first error argument's value, then the error's own
                    // message, then a fixed text when the response carries neither.
                    ErrorMessage = response?.Error?.Arguments?.FirstOrDefault()?.Value ?? response?.Error?.Message ?? "Error Executing test connection";
                }
            }
            catch (Exception)
            {
                HideProgressSpinner();
                ShowTestConnectionSuccessMsg = false;
                ShowTestConnectionErrorMsg = true;
                ErrorMessage = "Error Executing test connection";
            }
        }

        /// <summary>
        /// Builds the network-folder payload with the volume root as path and a password holding a
        /// Basic authorization value: for user "user" and password "pass", "user:pass" is UTF-8
        /// encoded and Base64'd to "Basic dXNlcjpwYXNz".
        /// </summary>
        private NetworkDriveTestConnectionPayload GetModel()
        {

            var model = new NetworkDriveTestConnectionPayload()
            {
                Credentials = new Credentials()
                {

                    Username = UserName,
                    Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + _Password))
                },
                Path = _volume.Root
            };

            return model;
        }

        /// <summary>
        /// Builds the cloud payload: the new bucket name and keys are serialized to a JSON string
        /// with an empty bucket path, while cloud type and credentials are copied unchanged from
        /// the volume's existing extra data.
        /// </summary>
        private NetworkCloudDriveTestConnectionPayload GetModelCloud()
        {
            var data = new CloudConnectionData
            {
                S3BucketPath = "",
                S3BucketName = BucketName,
                AccessKey = AccessKey,
                SecretKey = SecretAccessKey
            };
            var model = new NetworkCloudDriveTestConnectionPayload()
            {
                Path = string.Empty,
                CloudType = _volume.StorageExtraData.CloudType,
                Credentials = _volume.StorageExtraData.Credentials,
                CloudConnectionData = JsonConvert.SerializeObject(data)
            };

            return model;
        }
    }
}
