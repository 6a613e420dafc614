/*
 * Backs a dialog that adds archive storage to an NVR: a local drive, a network folder with a
 * username and password, or an S3 cloud bucket. LoadModel must run first: it stores the NVR and
 * its volumes, resets every input, and fills the drive and cloud choice lists. It then registers,
 * for each input, a check that compares the input with its value at load time.
 * TestConnectionCommand sends the folder or cloud target to INvrService.TestConnection and sets
 * the success or error flags. ApplyCommand runs the command handed to the constructor, while
 * GetModel and GetModelCloud turn the current inputs into request payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Resources;
using Newtonsoft.Json;


namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    public class NvrAddArchiveDriveDialogVm : ChangeNotifier
    {
        #region variables
        /// <summary>
        /// Starts true, so cloud stays offered until the first authorization value arrives through
        /// ValidateAuthZ.
        /// </summary>
        private bool _isLicensedAutoArchiveOnCloud = true;
        private readonly INvrService _nvrService;
        private List<Volume> _volumes;
        private Nvr _nvr;
        private string _ipAddress;
        /// <summary>
        /// Defaults to Cloud, but LoadModel switches it to Drive; GetModel, TestConnection and both
        /// CanExecute methods branch on it.
        /// </summary>
        private ArchiveDriveType _selectedDriveType = ArchiveDriveType.Cloud;
        private string _drivePath;
        private List<string> _drivePathList;
        private string _folderPath;
        /// <summary>
        /// Length limit for FolderPath: IsValidDepth becomes true once the path exceeds it, so a
        /// 41-character path sets it and a 40-character one does not.
        /// </summary>
        private readonly int _validDepth = 40;
        private bool _isValidDepth;
        private string _cloudPath;
        private List<string> _cloudPathList;
        private string _userName;
        private string _password;
        private string _bucketName;
        private string _accessKey;
        private string _secretAccessKey;
        private bool _enableCredentials = true;
        private bool _enableCloudCredentials = true;
        /// <summary>
        /// Holds the selection in force before the cloud warning opens, so the warning's Cancel can
        /// restore it.
        /// </summary>
        private ArchiveDriveType _lastSelectedDriveType;
        private DialogVm _disableDriveconfirmDialogVm;
        private bool _showTestConnectionSuccessMsg;
        private bool _showTestConnectionErrorMsg;
        private string _errorMessage;
        public DelegateCommand _applyCommand;
        private DelegateCommand _addArchiveDriveCommand;
        private ICommand _testConnectionCommand;
        private ICommand _archiveDriveToggleCommand;

        #endregion variables

        #region 1. Constructor
        /// <summary>
        /// ApplyCommand runs the supplied addArchiveDriveCommand. The cloud warning dialog is built
        /// once here and reused for every toggle to Cloud.
        /// </summary>
        public NvrAddArchiveDriveDialogVm(INvrService nvrService, DelegateCommand addArchiveDriveCommand)
        {
            _nvrService = nvrService;
            _addArchiveDriveCommand = addArchiveDriveCommand;
            _disableDriveconfirmDialogVm = new DialogVm
            {
                Margin = new System.Windows.Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 300,
                Content = new AlertVm { Content = "Once a cloud storage is defined, the archives will only be created on it. Any existing drives used prior to adding the cloud storage will remain accessible for playback and search but will no longer be used for archiving. It is suggested to remove the mapped drives and leave only the cloud storage.", OkContent = "Continue", CancelContent = "Cancel" },
                ShowHeader = true,
                Header = "VMS Cloud Warning",
                OkCommand = new DelegateCommand(() =>
                {
                    HideDialog(_disableDriveconfirmDialogVm);
                    // Cloud becomes the selection only here, after Continue; choosing Cloud in the
                    // toggle alone leaves SelectedDriveType unchanged.
                    SelectedDriveType = ArchiveDriveType.Cloud;
                }),
                CancelCommand = new DelegateCommand(() =>
                {
                    SelectedDriveType = _lastSelectedDriveType;
                    // Raised unconditionally so bound controls re-read the restored value even if
                    // assigning it did not change anything.
                    RaisePropertyChanged(nameof(SelectedDriveType));
                    HideDialog(_disableDriveconfirmDialogVm);
                }),
            };
            // Each value from the authorization stream re-reads the cloud licence flag;
            // ValidateAuthZ ignores the emitted bool itself.
            GetAuthZStream().Subscribe(ValidateAuthZ);
        }
        #endregion 1. Constructor

        #region 2. Dispose
        public override void Dispose()
        {
            // The warning dialog is created and held by this view model, so it is disposed before
            // the base.
            _disableDriveconfirmDialogVm.Dispose();
            base.Dispose();
        }
        #endregion 2. Dispose

        #region 3. Validation
        private void ValidateAuthZ(bool state)
        {
            IsLicensedAutoArchiveOnCloud = _authZService.LicAllowAutoArchiveOnCloud;
        }
        #endregion 3. Validation

        #region 4. Methods
        /// <summary>
        /// Clearing and resetting come before any input is assigned, and RegisterProp comes last,
        /// so the change checks compare against the values set in this load.
        /// </summary>
        public void LoadModel(Nvr nvr, List<Volume> volumes)
        {
            ClearRegistries();
            ResetChangeStatus();

            _nvr = nvr;
            _volumes = volumes;
            IpAddress = _nvr?.EndPoint?.Host;

            UserName = string.Empty;
            Password = string.Empty;

            SelectedDriveType = ArchiveDriveType.Drive;

            // Keeps only volumes with no VolumeId and a non-null Root, upper-cased; roots "d:\"
            // (no id) and "e:\" (id 5) give ["D:\"]. A null volume list leaves DrivePathList null.
            DrivePathList = _volumes?.Where(v => !v.VolumeId.HasValue && v.Root != null).Select(v => v.Root.ToUpper()).ToList();
            // Null when no volume qualifies. The DrivePath setter updates EnableCredentials, but
            // the FolderPath assignment below overwrites it, so EnableCredentials ends false after
            // loading.
            DrivePath = DrivePathList?.FirstOrDefault();
            FolderPath = string.Empty;

            BucketName = string.Empty;
            AccessKey = string.Empty;
            SecretAccessKey = string.Empty;

            // The first entry is a placeholder that the CloudPath setter and
            // CanExecuteTestConnection treat as no provider chosen. The list must be assigned
            // before CloudPath, because that setter reads its first element.
            CloudPathList = new List<string>
            {
                "Select Cloud",
                "Amazon",
                "Wasabi"
            };
            CloudPath = CloudPathList.First();

            ShowTestConnectionErrorMsg = false;
            ShowTestConnectionSuccessMsg = false;

            RegisterProp();
        }
        /// <summary>
        /// Copies each input into a local and registers a lambda that is true once the property
        /// differs from that copy. After loading with UserName "", typing "admin" makes its check
        /// true, and clearing the text makes it false again.
        /// </summary>
        private void RegisterProp()
        {
            var drivePath = DrivePath;
            RegisterProp(nameof(DrivePath), () => drivePath != DrivePath);

            var folderPath = FolderPath;
            RegisterProp(nameof(FolderPath), () => folderPath != FolderPath);

            var cloudPath = CloudPath;
            RegisterProp(nameof(CloudPath), () => cloudPath != CloudPath);

            var userName = UserName;
            RegisterProp(nameof(UserName), () => userName != UserName);

            var password = Password;
            RegisterProp(nameof(Password), () => password != Password);

            var bucketName = BucketName;
            RegisterProp(nameof(BucketName), () => bucketName != BucketName);

            var accessKey = AccessKey;
            RegisterProp(nameof(AccessKey), () => accessKey != AccessKey);

            var secretAccessKey = SecretAccessKey;
            RegisterProp(nameof(SecretAccessKey), () => secretAccessKey != SecretAccessKey);
        }
        /// <summary>
        /// Builds the payload for a drive or folder target. Credentials start as the plain UserName
        /// plus the Base64 of "UserName:password" with no scheme prefix (for "admin" and "pw", the
        /// Base64 of "admin:pw"), and the Drive branch nulls both.
        /// </summary>
        internal AddArchiveDrivePayload GetModel()
        {
            string path = string.Empty;
            Credentials newcredentials = new Credentials
            {
                Username = UserName,
                Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + _password)),
            };

            switch (SelectedDriveType)
            {
                case ArchiveDriveType.Drive:
                    // Only the first character of DrivePath is sent, so "D:\" gives "D". First
                    // throws on a null or empty string; the Drive branch of CanExecuteApply
                    // requires a non-blank DrivePath.
                    path = DrivePath.First().ToString();
                    newcredentials.Username = null;
                    newcredentials.Password = null;
                    break;
                case ArchiveDriveType.Folder:
                    path = FolderPath;
                    break;
                case ArchiveDriveType.Cloud:
                    // For Cloud the root here is the provider name, such as "Amazon";
                    // GetModelCloud builds the separate cloud payload.
                    path = CloudPath;
                    break;
            }
            // Drive maps to VolumeType.Getlocal, and Folder and Cloud both map to VolumeType.NAS.
            // Size is fixed at 20.
            var model = new AddArchiveDrivePayload
            {
                StorageExtradata = new ChangeCredentialReqModel
                {
                    Credentials = newcredentials,
                },
                Root = path,
                DriveType = SelectedDriveType == ArchiveDriveType.Drive ? VolumeType.Getlocal : VolumeType.NAS,
                Size = 20L,
                StorageType = StorageType.VMS,
            };

            return model;
        }

        internal AddCloudArchiveDrivePayload GetModelCloud()
        {
            CloudConnectionData cloudConnectionData = new CloudConnectionData
            {
                S3BucketPath = "",
                S3BucketName = BucketName,
                AccessKey = AccessKey,
                SecretKey = SecretAccessKey,
            };

            var model = new AddCloudArchiveDrivePayload
            {
                Root = "s3://" + BucketName,
                DriveType = VolumeType.NAS,
                Size = 20L,
                StorageType = StorageType.VMS,
                StorageExtradata = new CloudStorageExtraData
                {
                    Credentials = null,
                    IsDriveEnable = false,
                    Priority = 0,
                    CloudType = Enum.Parse<CloudType>(CloudPath),
                    RetentionDays = 30,
                    CloudConnectionData = JsonConvert.SerializeObject(cloudConnectionData),
                }
            };

            return model;
        }
        #endregion 4. Methods

        #region 5. Properties
        public bool IsLicensedAutoArchiveOnCloud
        {
            get { return _isLicensedAutoArchiveOnCloud; }
            set { SetProperty(ref _isLicensedAutoArchiveOnCloud, value); }
        }
        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }
        public ArchiveDriveType SelectedDriveType
        {
            get => _selectedDriveType;
            set
            {
                SetProperty(ref _selectedDriveType, value);
            }
        }
        public string DrivePath
        {
            get => _drivePath;
            set
            {
                SetProperty(ref _drivePath, value);
                // Any non-blank drive path enables the credential inputs.
                EnableCredentials = IsValidPathFormat(DrivePath);
            }
        }
        public List<string> DrivePathList
        {
            get => _drivePathList;
            set => SetProperty(ref _drivePathList, value);
        }
        public string FolderPath
        {
            get => _folderPath;
            set
            {
                SetProperty(ref _folderPath, value);
                EnableCredentials = IsValidPathFormat(FolderPath);
                // Length is read directly, so FolderPath must never be set to null; LoadModel
                // assigns string.Empty.
                IsValidDepth = _folderPath.Length > _validDepth;
            }
        }
        public bool IsValidDepth
        {
            get => _isValidDepth;
            set => SetProperty(ref _isValidDepth, value);
        }
        public string CloudPath
        {
            get => _cloudPath;
            set
            {
                SetProperty(ref _cloudPath, value);
                // Cloud credential inputs are enabled only once a provider other than the
                // placeholder is chosen. CloudPathList must already be set, or First fails.
                EnableCloudCredentials = CloudPath != CloudPathList.First();
            }
        }
        public List<string> CloudPathList
        {
            get => _cloudPathList;
            set => SetProperty(ref _cloudPathList, value);
        }
        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }
        public string BucketName
        {
            get => _bucketName;
            set => SetProperty(ref _bucketName, value);
        }
        public string AccessKey
        {
            get => _accessKey;
            set => SetProperty(ref _accessKey, value);
        }
        public string SecretAccessKey
        {
            get => _secretAccessKey;
            set => SetProperty(ref _secretAccessKey, value);
        }
        public bool EnableCredentials
        {
            get => _enableCredentials;
            set => SetProperty(ref _enableCredentials, value);
        }
        public bool EnableCloudCredentials
        {
            get => _enableCloudCredentials;
            set => SetProperty(ref _enableCloudCredentials, value);
        }
        public bool ShowTestConnectionSuccessMsg
        {
            get => _showTestConnectionSuccessMsg;
            set => SetProperty(ref _showTestConnectionSuccessMsg, value);
        }
        public bool ShowTestConnectionErrorMsg
        {
            get => _showTestConnectionErrorMsg;
            set => SetProperty(ref _showTestConnectionErrorMsg, value);
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }
        public ICommand CancelCommand { get; set; }
        public DelegateCommand ApplyCommand
        {
            get
            {
                // Created lazily once. Apply builds no payload itself; it runs the command given
                // to the constructor. Each observed property re-evaluates CanExecuteApply on
                // change, and ShowTestConnectionSuccessMsg is among them so a successful test
                // enables the button.
                return _applyCommand ?? (_applyCommand = new DelegateCommand(() => _addArchiveDriveCommand?.Execute(), CanExecuteApply)
                    .ObservesProperty(() => SelectedDriveType)
                    .ObservesProperty(() => DrivePath)
                    .ObservesProperty(() => FolderPath)
                    .ObservesProperty(() => CloudPath)
                    .ObservesProperty(() => UserName)
                    .ObservesProperty(() => Password)
                    .ObservesProperty(() => BucketName)
                    .ObservesProperty(() => AccessKey)
                    .ObservesProperty(() => SecretAccessKey)
                    .ObservesProperty(() => ShowTestConnectionSuccessMsg));
                           
            }
        }
        private bool CanExecuteApply()
        {
            // && binds tighter than ||, so a Drive with a non-blank path is enough. Otherwise a
            // successful test is needed and its inputs must still pass CanExecuteTestConnection.
            // Blanking the password after a success disables Apply again, even though the success
            // flag stays set.
            return (SelectedDriveType == ArchiveDriveType.Drive && !string.IsNullOrWhiteSpace(DrivePath)
                || (ShowTestConnectionSuccessMsg && CanExecuteTestConnection()));
        }
        public ICommand TestConnectionCommand
        {
            get
            {
                // Created lazily once; each observed input re-runs CanExecuteTestConnection when
                // it changes.
                return _testConnectionCommand ?? (_testConnectionCommand = new DelegateCommand(TestConnection, CanExecuteTestConnection)
                    .ObservesProperty(() => SelectedDriveType)
                    .ObservesProperty(() => DrivePath)
                    .ObservesProperty(() => FolderPath)
                    .ObservesProperty(() => CloudPath)
                    .ObservesProperty(() => UserName)
                    .ObservesProperty(() => Password)
                    .ObservesProperty(() => BucketName)
                    .ObservesProperty(() => AccessKey)
                    .ObservesProperty(() => SecretAccessKey));
            }
        }

        /// <summary>
        /// Any exception hides the spinner and shows the generic error message.
        /// </summary>
        private async void TestConnection()
        {
            try
            {
                // Clearing both flags first means Apply stays disabled for Folder and Cloud while
                // a test is running.
                ShowTestConnectionSuccessMsg = false;
                ShowTestConnectionErrorMsg = false;
                ResponseModel<string, ErrorModel> response;
                string path = String.Empty;
                switch (SelectedDriveType)
                {
                    case ArchiveDriveType.Drive:
                        path = DrivePath;
                        break;
                    case ArchiveDriveType.Folder:
                        path = FolderPath;
                        break;
                    case ArchiveDriveType.Cloud:
                        path = CloudPath;
                        break;
                }

                var s3ConnectionData = new CloudConnectionData
                {
                    S3BucketPath = "",
                    S3BucketName = BucketName,
                    AccessKey = AccessKey,
                    SecretKey = SecretAccessKey,
                };

                ShowProgressSpinner();

                if (SelectedDriveType == ArchiveDriveType.Cloud)
                {
                    // Cloud tests send the provider name as Path and the bucket and keys as JSON;
                    // Enum.Parse needs CloudPath to be a CloudType member name.
                    var payload = new NetworkCloudDriveTestConnectionPayload
                    {
                        Path = CloudPath,
                        CloudType = Enum.Parse<CloudType>(CloudPath),
                        Credentials = null,
                        CloudConnectionData = JsonConvert.SerializeObject(s3ConnectionData),
                    };

                    // _nvr must be loaded. A null _nvr throws here and the exception is handled
                    // by the catch.
                    response = await _nvrService.TestConnection(payload, _nvr.Id);
                }
                else
                {
                    // The password field here is "Basic " followed by the Base64 of
                    // "UserName:Password", whereas GetModel sends the Base64 part alone.
                    var payload = new NetworkDriveTestConnectionPayload
                    {
                        Path = path,
                        Credentials = new Credentials
                        {
                            Username = UserName,
                            Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)),
                        }
                    };

                    response = await _nvrService.TestConnection(payload, _nvr.Id);
                }
                HideProgressSpinner();

                // Any non-null result other than "false" in any casing counts as success: "true"
                // or "OK" pass, while "False" or a null result shows the error.
                if (response?.Result != null && response.Result.ToUpperInvariant() != ("false").ToUpperInvariant())
                {
                    ShowTestConnectionSuccessMsg = true;
                    ShowTestConnectionErrorMsg = false;
                }
                else
                {
                    ShowTestConnectionSuccessMsg = false;
                    ShowTestConnectionErrorMsg = true;
                    // The service's own error message is shown when present; the fixed text is
                    // used when the response or its error is missing.
                    ErrorMessage = response?.Error?.Message ?? "Error Executing test connection";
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
        /// Drive has no case, so this always returns false for it; Apply for Drive relies on its
        /// own path check instead.
        /// </summary>
        private bool CanExecuteTestConnection()
        {
            bool enabled = false;
            switch (SelectedDriveType)
            {
                case ArchiveDriveType.Folder:
                    // Folder needs a non-blank path, username and password; the two IsValid checks
                    // repeat the same blank test.
                    enabled = !string.IsNullOrWhiteSpace(FolderPath) && !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password) && IsValidUserNameFormat(UserName) && IsValidPathFormat(FolderPath);
                    break;
                case ArchiveDriveType.Cloud:
                    // Cloud needs a chosen provider plus a non-blank bucket, access key and secret
                    // key.
                    enabled = CloudPath != CloudPathList.First() && !string.IsNullOrWhiteSpace(BucketName) && !string.IsNullOrWhiteSpace(AccessKey) && !string.IsNullOrWhiteSpace(SecretAccessKey);
                    break;
            }

            return enabled;
        }
        /// <summary>
        /// Only a blank test: any string containing a non-whitespace character counts as valid.
        /// </summary>
        public bool IsValidPathFormat(string path)
        {
            return (!string.IsNullOrWhiteSpace(path));
        }
        public bool IsValidUserNameFormat(string path)
        {
            return (!string.IsNullOrWhiteSpace(path));
        }
        public ICommand ArchiveDriveToggleCommand
        {
            get => _archiveDriveToggleCommand ?? (_archiveDriveToggleCommand = new DelegateCommand<ArchiveDriveType?>(ExecuteArchiveDriveToggle));
        }

        /// <summary>
        /// A null parameter is ignored. Choosing Cloud, even when Cloud is already selected, only
        /// records the current type and opens the warning, and the dialog's commands decide the
        /// final selection. Every other type is applied at once without a warning.
        /// </summary>
        private void ExecuteArchiveDriveToggle(ArchiveDriveType? v)
        {
            if (!v.HasValue)
            {
                return;
            }

            var toggleArchiveDriveType = v.Value;
            if (toggleArchiveDriveType == ArchiveDriveType.Cloud)
            {
                _lastSelectedDriveType = SelectedDriveType;
                ShowDialog(_disableDriveconfirmDialogVm);
            }
            else
            {
                SelectedDriveType = toggleArchiveDriveType;
            }
        }
        #endregion 5. Properties
    }
}
