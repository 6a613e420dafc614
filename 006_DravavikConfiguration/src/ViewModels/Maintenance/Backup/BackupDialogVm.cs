/*
 * Drives a dialog for choosing a backup destination: either a local drive and a folder inside it,
 * or a network path with credentials. Load fetches drives from the backup service and picks the
 * drive whose name starts the saved location. It rebuilds the folder breadcrumb in
 * SelectedFolderList and lists child folders in LocalDrivesListFolderPathList. The navigation
 * commands then push or pop that breadcrumb and fetch the children again. The _isLoading flag
 * stops the SelectedDrive setter from acting while Load runs, and RegisterProp snapshots the
 * loaded values so later edits register as changes. Apply checks free space for local targets and
 * then runs the owner's command, and the owner reads the result through GetModel or
 * GetModelForNetworkPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Contracts;
using System.Collections.ObjectModel;
using System.IO;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Maintenance.Backup
{
    public class BackupDialogVm : ChangeNotifier
    {
        private readonly IBackupService _backupService;

        private ObservableCollection<DrivesInfoVm> _drivesList = new ObservableCollection<DrivesInfoVm>();
        private ObservableCollection<FolderInfoVm> _localDrivesListFolderPathList = new ObservableCollection<FolderInfoVm>();
        private ObservableCollection<FolderInfoVm> _selectedFolderList = new ObservableCollection<FolderInfoVm>();

        /// <summary>
        /// Supplied by the owner and run by ExecuteApply with ApplyCommandCallBack as its
        /// parameter, so the owner reports its outcome back through an ErrorModel.
        /// </summary>
        private DelegateCommand<Action<ErrorModel>> _addNetworkDriveCommand = null;

        private DialogVm _lowSpaceErrorDlgVm;
        /// <summary>
        /// When true, Apply checks free space for local targets, shows the spinner before running
        /// the owner's command, and turns a non-null callback error into a message; when false none
        /// of these happen.
        /// </summary>
        private bool _displayLowSpaceErrorDlgVm = false;

        /// <summary>
        /// True only inside Load; while set, the SelectedDrive setter accepts null and neither
        /// resets the breadcrumb nor starts a folder refresh.
        /// </summary>
        private bool _isLoading = false;

        private DelegateCommand<FolderInfoVm> _loadSubFolderCommand = null;
        private DelegateCommand _backCommand = null;

        public BackupDialogVm(IBackupService backupService, DelegateCommand<Action<ErrorModel>> addNetworkDriveCommand, bool displayLowSpaceErrorDlgVm)
        {
            _backupService = backupService;
            _addNetworkDriveCommand = addNetworkDriveCommand;

            // One error dialog reused for every low-space warning; ExecuteApply replaces its
            // content each time, and both OK and Cancel only hide it.
            _lowSpaceErrorDlgVm = new DialogVm()
            {
                Margin = new System.Windows.Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                Header = "Error",
                ShowActionButtons = false,
                CancelCommand = new DelegateCommand(() =>
                {
                    HideDialog(_lowSpaceErrorDlgVm);
                }),
                OkCommand = new DelegateCommand(() =>
                {
                    HideDialog(_lowSpaceErrorDlgVm);
                })
            };
            _displayLowSpaceErrorDlgVm = displayLowSpaceErrorDlgVm;
        }


        /// <summary>
        /// Rebuilds all dialog state from a saved location. The change registry is cleared first
        /// and RegisterProp runs last, so the change checks compare against the final loaded
        /// values, not the intermediate ones assigned here.
        /// </summary>
        public async Task Load(string BackupLocation, DriveType driveType, bool suppressSpinner)
        {
            if (!suppressSpinner)
            {
                ShowProgressSpinner();
            }

            ClearRegistries();
            ResetChangeStatus();
            // Must be set before SelectedDrive is assigned below; otherwise the setter would
            // refuse a null value and start its own unawaited folder refresh.
            _isLoading = true;

            var drives = await _backupService.GetBackupDrives();

            DrivesList.Clear();
            if (drives != null)
            {
                var backupDriveList = drives.Select(v =>
                {
                    var vm = new DrivesInfoVm();
                    vm.LoadModel(v);
                    return vm;
                }).ToList();

                DrivesList.AddRange(backupDriveList);
            }

            SelectedFolderList.Clear();
            // A location counts as local only if it starts with a listed drive name. For example,
            // with a drive named D:\, the location D:\Backups\Daily selects that drive, while a
            // share path selects none and leaves SelectedDrive null.
            if (BackupLocation != null && DrivesList.Any(d => BackupLocation.StartsWith(d.Name)))
            {   // Add the base folder only if it is a local drive
                SelectedDrive = DrivesList.FirstOrDefault(d => BackupLocation.StartsWith(d.Name));
                RaisePropertyChanged(nameof(SelectedDrive));
            }
            else
            {
                SelectedDrive = null;
            }

            // Sets DisplaySelectedFolder to the drive name and lists the drive's top-level
            // folders; it returns at once when no drive matched.
            await RefreshFoldersForSelectedDrive(suppressSpinner);

            // Network mode is used when the caller asks for it, or when the type is unknown and
            // the location matched no local drive.
            IsNetworkDriveSelected = driveType == DriveType.Network || (driveType == DriveType.Unknown && _selectedDrive == null);
            UserName = string.Empty;
            Password = string.Empty;

            // No drive matched, so the location is kept as a NAS path. The first drive is only
            // preselected, and because _isLoading is still set, this assignment loads no folders.
            if(_selectedDrive == null)
            {
                IsDriveSelected = false;
                NasFolderPath = BackupLocation;

                SelectedDrive = DrivesList.FirstOrDefault();
            }
            else
            {
                if (!IsNetworkDriveSelected && !string.IsNullOrWhiteSpace(BackupLocation))
                {
                    // Splits the location into segments and drops the empty ones left by doubled
                    // or trailing separators. For D:\Backups\Daily this gives [D:, Backups,
                    // Daily]. The root gets FullPath D:\, and each child appends its segment with
                    // any doubled backslash collapsed, giving D:\Backups and then
                    // D:\Backups\Daily.
                    var dirList = BackupLocation.Split("\\").Where(d => !string.IsNullOrWhiteSpace(d)).ToList();

                    var rootFolder = new FolderInfoVm();
                    rootFolder.LoadModel(new FolderInfo() { FullPath = dirList[0] + "\\", Name = dirList[0] + "\\" });
                    SelectedFolderList.Add(rootFolder);

                    foreach (var dir in dirList.Skip(1))
                    {
                        var subFolder = new FolderInfoVm();
                        subFolder.LoadModel(new FolderInfo() { FullPath = (SelectedFolderList.Last().FullPath + "\\" + dir).Replace("\\\\","\\"), Name = dir });
                        SelectedFolderList.Add(subFolder);
                    }

                    DisplaySelectedFolder = BackupLocation;

                    // The deepest segment is popped and handed to CreateSubFolderTree, which
                    // pushes it back, lists its children and rebuilds the display path, so the
                    // browser opens inside the saved folder. With only the root segment, the drive
                    // listing from the earlier refresh stays.
                    if(SelectedFolderList.Count > 1)
                    {
                        var parentFolder = SelectedFolderList.Last();
                        SelectedFolderList.Remove(parentFolder);

                        await CreateSubFolderTree(parentFolder);
                    }
                }
                // Drive mode is kept only when the rebuilt display path reproduces the location
                // exactly. For D:\Backups\ the rebuilt path is D:\Backups, the comparison fails
                // and the location moves to NasFolderPath.
                IsDriveSelected = DisplaySelectedFolder.Equals(BackupLocation);
                NasFolderPath = IsDriveSelected ? string.Empty : BackupLocation;
            }

            // Loading ends before the snapshot, and the test messages are reset because the
            // setters above may have changed them.
            _isLoading = false;
            HideProgressSpinner();

            ShowTestConnectionErrorMsg = false;
            ShowTestConnectionSuccessMsg = false;

            RegisterProp();
        }

        /// <summary>
        /// Captures each current value in a local variable and registers a predicate that reports a
        /// change when the live value differs. SelectedDrive is compared by reference.
        /// NasFolderPath counts only when the new value is also non-blank.
        /// </summary>
        private void RegisterProp()
        {
            var selectedDriv = SelectedDrive;
            RegisterProp(nameof(SelectedDrive), () => !ReferenceEquals(selectedDriv, SelectedDrive));

            var displaySelectedFolder = DisplaySelectedFolder;
            RegisterProp(nameof(DisplaySelectedFolder), () => displaySelectedFolder != DisplaySelectedFolder);

            var nasFldrPath = NasFolderPath;
            RegisterProp(nameof(NasFolderPath), () => nasFldrPath != NasFolderPath && IsValidPathFormat());

            var user = UserName;
            RegisterProp(nameof(UserName), () => user != UserName);

            var pwd = Password;
            RegisterProp(nameof(Password), () => pwd != Password);
        }

        /// <summary>
        /// Lists the top-level folders of the selected drive and gives each one
        /// LoadSubFolderCommand, so opening it drills in. The spinner is hidden after the call even
        /// when suppressSpinner skipped showing it. If the service throws, the exception reaches
        /// the caller with the spinner still showing.
        /// </summary>
        private async Task RefreshFoldersForSelectedDrive(bool suppressSpinner)
        {
            if (SelectedDrive == null)
                return;

            DisplaySelectedFolder = SelectedDrive.Name;

            if (!suppressSpinner)
            {
                ShowProgressSpinner();
            }

            var folders = await _backupService.GetBackupFolders(DisplaySelectedFolder);

            HideProgressSpinner();
            LocalDrivesListFolderPathList.Clear();
            if (folders != null)
            {
                var folderList = folders.Select(v =>
                {
                    var vm = new FolderInfoVm();
                    vm.LoadModel(v);
                    vm.LoadSubFolderCommand = LoadSubFolderCommand;
                    return vm;
                }).ToList();

                LocalDrivesListFolderPathList.AddRange(folderList);
            }
        }


        /// <summary>
        /// Returns the children of parentFolder as view models that share LoadSubFolderCommand. It
        /// returns an empty list when parentFolder is null or the service returns null; exceptions
        /// from the service propagate to the caller.
        /// </summary>
        private async Task<List<FolderInfoVm>> GetSubFoldersList(FolderInfoVm parentFolder)
        {
            List<FolderInfoVm> foldrs = new List<FolderInfoVm>();

            if (parentFolder == null) return foldrs;

            ShowProgressSpinner();
            var folders = await _backupService.GetBackupFolders(parentFolder.FullPath);
            HideProgressSpinner();

            if (folders != null)
            {
                foldrs = folders.Select(v =>
                {
                    var vm = new FolderInfoVm();
                    vm.LoadModel(v);
                    vm.LoadSubFolderCommand = LoadSubFolderCommand;
                    return vm;
                }).ToList();
            }

            return foldrs;
        }

        /// <summary>
        /// Navigates into parentFolder. It pushes the folder onto the breadcrumb unless
        /// backtracking, because Back has already popped down to it, then replaces the child
        /// listing and recomputes the display path. The push comes before the fetch, so a failed
        /// fetch leaves the folder on the breadcrumb until the caller removes it.
        /// </summary>
        public async Task CreateSubFolderTree(FolderInfoVm parentFolder, bool isbacktracking = false)
        {
            if (parentFolder == null)
                return;

            if (!isbacktracking)
            {
                SelectedFolderList.Add(parentFolder);
            }

            var subFolders = await GetSubFoldersList(parentFolder);

            LocalDrivesListFolderPathList.Clear();
            subFolders.ForEach(v => LocalDrivesListFolderPathList.Add(v));

            if (SelectedFolderList.Any())
            {
                // A root entry such as D:\ already ends in a separator, so it is used as a prefix
                // and not joined. [D:\, Backups, Daily] yields D:\Backups\Daily, while a
                // breadcrumb without a root, such as [Backups, Daily], yields Backups\Daily.
                var isRoot = SelectedFolderList[0].Name.EndsWith(":\\");
                DisplaySelectedFolder = (isRoot ? SelectedFolderList[0].Name : "") + string.Join("\\", SelectedFolderList.Skip(isRoot ? 1 : 0).Select(v => v.Name));
            }
        }

        public DelegateCommand<FolderInfoVm> LoadSubFolderCommand
        {
            get
            {
                // Created once and shared by every listed FolderInfoVm, so every folder in the
                // listing uses the same navigation.
                return _loadSubFolderCommand ?? (_loadSubFolderCommand = new DelegateCommand<FolderInfoVm>(ExecuteLoadSubFolderCommand));
            }
        }

        /// <summary>
        /// Async void because the command invokes it without awaiting. Failures are handled here:
        /// the folder pushed by CreateSubFolderTree is removed again and an error is shown.
        /// </summary>
        private async void ExecuteLoadSubFolderCommand(FolderInfoVm folderInfoVm)
        {
            try
            {
                await CreateSubFolderTree(folderInfoVm);
            }
            catch (Exception)
            {
                HideProgressSpinner();
                SelectedFolderList.Remove(folderInfoVm);
                ShowTestConnectionErrorMsg = true;
                ErrorMessage = "Could not open the selected folder";
            }
        }

        public DelegateCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new DelegateCommand(ExecuteBackCommand));
            }
        }

        /// <summary>
        /// Pops one breadcrumb level. With two or more entries it removes the last one and lists
        /// the children of the new last entry; with one or none it clears the breadcrumb and lists
        /// the drive root. The breadcrumb and display path are copied first so that a failed fetch
        /// can restore them.
        /// </summary>
        private async void ExecuteBackCommand()
        {
            var previousFolders = SelectedFolderList.ToList();
            var previousDisplayFolder = DisplaySelectedFolder;
            try
            {
                var parentFolder = SelectedFolderList.Count > 1 ? SelectedFolderList[SelectedFolderList.Count - 2] : null;

                if (parentFolder != null)
                {
                    var currentFolder = SelectedFolderList[SelectedFolderList.Count - 1];

                    SelectedFolderList.Remove(currentFolder);

                    await CreateSubFolderTree(parentFolder, true);
                }
                else
                {
                    SelectedFolderList.Clear();
                    DisplaySelectedFolder = "";

                    await RefreshFoldersForSelectedDrive(false);
                }
            }
            catch (Exception)
            {
                HideProgressSpinner();
                SelectedFolderList.Clear();
                previousFolders.ForEach(v => SelectedFolderList.Add(v));
                DisplaySelectedFolder = previousDisplayFolder;
                ShowTestConnectionErrorMsg = true;
                ErrorMessage = "Could not open the selected folder";
            }
        }

        /// <summary>
        /// Result for a local destination: the displayed folder path with the selected drive's
        /// type. GetDriveType reads SelectedDrive.DriveType, so a drive must be selected before
        /// calling this.
        /// </summary>
        public ExportDrivePathUpdate GetModel()
        {
            return new ExportDrivePathUpdate
            {
                DestinationPath = DisplaySelectedFolder,
                ExportType = 1,
                DriveType = GetDriveType(),
                LocationType = GetLocationType(),
            };
        }

        /// <summary>
        /// Result for a network destination. With the drive sub-option it sends empty credentials
        /// and the displayed folder; otherwise it sends the NAS path and a Password field holding a
        /// Basic authorization value. That value is "Basic " plus Base64 of the UTF-8
        /// user:password, so user a with password b gives Basic YTpi.
        /// </summary>
        public ExportNetworkDrivePathUpdate GetModelForNetworkPath()
        {
            return new ExportNetworkDrivePathUpdate
            {
                Credentials = IsDriveSelected ? new global::Dravavik.Common.Models.Credentials() { } : new global::Dravavik.Common.Models.Credentials { Username = this.UserName, Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.UserName + ":" + this.Password)) },
                DestinationPath = IsDriveSelected ? DisplaySelectedFolder : NasFolderPath,
                ExportType = 1,
                DriveType = DriveType.Network,
                LocationType = GetLocationType()
            };
        }

        /// <summary>
        /// Returns Drive only when both the network option and its drive sub-option are on; every
        /// other combination gives Folder.
        /// </summary>
        internal LocationType GetLocationType()
        {
            if (!IsNetworkDriveSelected)
                return LocationType.Folder;
            else
            {
                if (!IsDriveSelected)
                    return LocationType.Folder;
                else
                    return LocationType.Drive;
            }
        }

        internal DriveType GetDriveType()
        {
            return SelectedDrive.DriveType;
        }

        #region-------BackupDialogVm properties - View bindings-------

        public ObservableCollection<DrivesInfoVm> DrivesList
        {
            get { return _drivesList; }
            set { SetProperty(ref _drivesList, value); }
        }

        private DrivesInfoVm _selectedDrive;
        public DrivesInfoVm SelectedDrive
        {
            get
            {
                return _selectedDrive;
            }
            // Outside Load, a null value is refused while drives exist, and the old value is
            // announced again so the bound control snaps back instead of clearing the selection.
            set
            {
                // Do not change selectedDrive while binding process is- on Or after loading when only one drive is available.
                if (value == null && DrivesList.Any() && !_isLoading)
                {
                    RaisePropertyChanged(nameof(SelectedDrive));
                    return;
                }

                // Computed before SetProperty, because afterwards SelectedDrive already holds the
                // new value. Only a switch between two non-null drives with different names resets
                // the breadcrumb to the new root.
                bool isDriveChanged = SelectedDrive != null && value != null && !string.Equals(SelectedDrive.Name, value.Name);

                SetProperty(ref _selectedDrive, value);

                if (!_isLoading)
                {
                    if (isDriveChanged)
                    {
                        SelectedFolderList.Clear();
                        var folder = new FolderInfoVm();
                        folder.LoadModel(new FolderInfo() { FullPath = SelectedDrive.Name, Name = SelectedDrive.Name });
                        SelectedFolderList.Add(folder);
                    }

                    // Not awaited, because a setter cannot await, so the setter returns before the
                    // folder list arrives.
                    RefreshFoldersForSelectedDrive(false);
                }

            }
        }

        public ObservableCollection<FolderInfoVm> LocalDrivesListFolderPathList
        {
            get { return _localDrivesListFolderPathList; }
            set { SetProperty(ref _localDrivesListFolderPathList, value); }
        }

        public ObservableCollection<FolderInfoVm> SelectedFolderList
        {
            get { return _selectedFolderList; }
            set { SetProperty(ref _selectedFolderList, value); }
        }

        #endregion

        #region-------BackupDialogVm properties - View bindings-------

        private string _displaySelectedFolder;
        public string DisplaySelectedFolder
        {
            get { return _displaySelectedFolder; }
            set
            {
                SetProperty(ref _displaySelectedFolder, value);
            }
        }

        private bool _isNetworkDriveSelected = true;
        public bool IsNetworkDriveSelected
        {
            get { return _isNetworkDriveSelected; }
            set { SetProperty(ref _isNetworkDriveSelected, value); }
        }

        private bool _isDriveSelected = true;
        /// <summary>
        /// In network mode, switching between the drive and NAS sub-options discards any earlier
        /// test result, so a NAS path has to be tested again before Apply.
        /// </summary>
        public bool IsDriveSelected
        {
            get { return _isDriveSelected; }
            set
            {
                SetProperty(ref _isDriveSelected, value);
                if (IsNetworkDriveSelected)
                {
                    ShowTestConnectionErrorMsg = false;
                    ShowTestConnectionSuccessMsg = false;
                }
            }
        }

        private string _nasFolderPath;
        public string NasFolderPath
        {
            get { return _nasFolderPath; }
            // Any edit clears the success flag, which enables Test Connection again and blocks
            // Apply for the NAS case until the new path passes. Credentials are enabled only while
            // the path is non-blank.
            set
            {
                SetProperty(ref _nasFolderPath, value);
                EnableCredentials = IsValidPathFormat();
                ShowTestConnectionSuccessMsg = false;
            }
        }

        private bool _enableCredentials = true;
        public bool EnableCredentials
        {
            get { return _enableCredentials; }
            set { SetProperty(ref _enableCredentials, value); }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            // A changed user name invalidates an earlier successful test.
            set
            {
                SetProperty(ref _userName, value);
                ShowTestConnectionSuccessMsg = false;
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            // A changed password invalidates an earlier successful test.
            set
            {
                SetProperty(ref _password, value);
                ShowTestConnectionSuccessMsg = false;
            }
        }

        private bool _showTestConnectionSuccessMsg = false;
        public bool ShowTestConnectionSuccessMsg
        {
            get { return _showTestConnectionSuccessMsg; }
            set { SetProperty(ref _showTestConnectionSuccessMsg, value); }

        }

        private bool _showTestConnectionErrorMsg = false;
        public bool ShowTestConnectionErrorMsg
        {
            get { return _showTestConnectionErrorMsg; }
            set { SetProperty(ref _showTestConnectionErrorMsg, value); }
        }

        private string _errorMessage = null;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        private string _successMessage = "Remote machine connected successfully";
        public string SuccessMessage
        {
            get { return _successMessage; }
            set { SetProperty(ref _successMessage, value); }
        }
        #endregion

        #region-------BackupDialogVm properties - View bindings-------

        public ICommand CancelCommand { get; set; }

        public DelegateCommand _applyCommand = null;
        /// <summary>
        /// ObservesProperty makes Prism re-evaluate CanExecuteApply whenever one of these
        /// properties raises PropertyChanged.
        /// </summary>
        public DelegateCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new DelegateCommand(ExecuteApply, CanExecuteApply)
                   .ObservesProperty(() => SelectedDrive)
                   .ObservesProperty(() => DisplaySelectedFolder)
                   .ObservesProperty(() => IsNetworkDriveSelected)
                   .ObservesProperty(() => IsDriveSelected)
                   .ObservesProperty(() => NasFolderPath)
                   .ObservesProperty(() => UserName)
                   .ObservesProperty(() => Password)
                   .ObservesProperty(() => ShowTestConnectionSuccessMsg);
                }

                return _applyCommand;
            }
        }

        /// <summary>
        /// Local mode only needs a pending change. Network mode needs a pending change and either
        /// the drive sub-option, or a non-blank NAS path, user name and password that passed Test
        /// Connection after their last edit.
        /// </summary>
        private bool CanExecuteApply()
        {
            var canApply = !IsNetworkDriveSelected && IsDirty;

            var canApplyForNetwokPath = IsNetworkDriveSelected &&
                    IsDirty &&
                    (IsDriveSelected ||
                        (IsNetworkDriveSelected && !IsDriveSelected &&
                            !string.IsNullOrWhiteSpace(NasFolderPath) &&
                            !string.IsNullOrWhiteSpace(UserName) &&
                            !string.IsNullOrWhiteSpace(Password) &&
                            IsValidPathFormat() &&
                            ShowTestConnectionSuccessMsg
                        ));

            return canApply || canApplyForNetwokPath;
        }
        /// <summary>
        /// Both test messages are cleared first. With the low-space check on and a local target, a
        /// drive whose available space is below its required space shows the error dialog and
        /// stops; otherwise the owner's command runs with the callback.
        /// </summary>
        private void ExecuteApply()
        {
            ShowTestConnectionErrorMsg = false;
            ShowTestConnectionSuccessMsg = false;
            if (_displayLowSpaceErrorDlgVm && !IsNetworkDriveSelected)
            {
                if(SelectedDrive.AvailableFreeSpace < SelectedDrive.RequiredFreeSpace)
                {
                    _lowSpaceErrorDlgVm.Content = new AlertVm()
                    {
                        IsCancelVisible = false,
                        Content = _localeService.GetLocaleString("export_destination_error_desc1").Replace("#ValnebexSpace#", "") + _localeService.GetLocaleString("export_destination_error_desc2").Replace("#ValnebexSpace#", SelectedDrive.RequiredFreeSpaceInGB.ToString())
                    };

                    ShowDialog(_lowSpaceErrorDlgVm);
                    return;
                }
            }

            if (_displayLowSpaceErrorDlgVm)
            {
                ShowProgressSpinner();
            }

            _addNetworkDriveCommand?.Execute(ApplyCommandCallBack);
        }

        /// <summary>
        /// Always hides the spinner, even when ExecuteApply did not show it. A non-null ErrorModel
        /// is shown, as the fixed low-space text, only when the low-space check is on.
        /// </summary>
        private void ApplyCommandCallBack(ErrorModel errorModel)
        {
            HideProgressSpinner();
            if (_displayLowSpaceErrorDlgVm && errorModel != null)
            {
                ShowTestConnectionErrorMsg = true;
                ErrorMessage = "The selected folder has less than the minimum 250 GB free space. Please correct and try again.";
            }
        }

        private ICommand _testConnectionCommand = null;
        public ICommand TestConnectionCommand
        {
            get
            {
                if (_testConnectionCommand == null)
                {
                    _testConnectionCommand = new DelegateCommand(TestConnection, CanExecuteTestConnection)
                 .ObservesProperty(() => IsNetworkDriveSelected)
                 .ObservesProperty(() => IsDriveSelected)
                 .ObservesProperty(() => NasFolderPath)
                 .ObservesProperty(() => UserName)
                 .ObservesProperty(() => Password)
                 .ObservesProperty(() => ShowTestConnectionSuccessMsg);
                }

                return _testConnectionCommand;
            }
        }

        /// <summary>
        /// A non-null response counts as failure and a null one as success. Success also disables
        /// Test Connection and satisfies the test condition in CanExecuteApply.
        /// </summary>
        private async void TestConnection()
        {
            try
            {
                var payload = new BackupTestConnectionPayload()
                {
                    NasPath = NasFolderPath,
                    Credentials = new global::Dravavik.Common.Models.Credentials { Username = UserName, Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)) }
                };
                // If TestConnection throws, the spinner is hidden and the connection error is
                // shown.
                ShowProgressSpinner();
                var response = await _backupService.TestConnection(payload);
                HideProgressSpinner();

                if (response != null)
                {
                    ShowTestConnectionSuccessMsg = false;
                    ShowTestConnectionErrorMsg = true;
                    ErrorMessage = "Could not connect to remote machine";
                }
                else
                {
                    ShowTestConnectionSuccessMsg = true;
                    ShowTestConnectionErrorMsg = false;
                }
            }
            catch (Exception)
            {
                HideProgressSpinner();
                ShowTestConnectionSuccessMsg = false;
                ShowTestConnectionErrorMsg = true;
                ErrorMessage = "Could not connect to remote machine";
            }
        }

        /// <summary>
        /// Enabled only for the NAS sub-option, with every field filled and no success recorded, so
        /// after a passed test an edit must clear the flag before testing again.
        /// </summary>
        private bool CanExecuteTestConnection()
        {
            return IsNetworkDriveSelected && !IsDriveSelected &&
                    !string.IsNullOrWhiteSpace(NasFolderPath) &&
                    !string.IsNullOrWhiteSpace(UserName) &&
                    !string.IsNullOrWhiteSpace(Password) &&
                    IsValidPathFormat() &&
                    !ShowTestConnectionSuccessMsg;

        }
        #endregion
        /// <summary>
        /// Non-blank is the only format rule, and CanExecuteApply, CanExecuteTestConnection,
        /// EnableCredentials and the NasFolderPath change check all depend on it.
        /// </summary>
        private bool IsValidPathFormat()
        {
            return !string.IsNullOrWhiteSpace(NasFolderPath);
        }

    }

    /// <summary>
    /// Flat copy of a DriveInfoModel for binding; every property stays at its default until
    /// LoadModel runs.
    /// </summary>
    public class DrivesInfoVm
    {
        private DriveInfoModel _driveInfo;

        public void LoadModel(DriveInfoModel driveInfo)
        {
            _driveInfo = driveInfo;

            Name = driveInfo.Name;
            VolumeLabel = driveInfo.VolumeLabel;
            // Shows the label with the name in parentheses, for example label Data and name D:\
            // give Data (D:\); without a label only the name is shown.
            DisplayName = string.IsNullOrWhiteSpace(VolumeLabel) ? Name : ($"{VolumeLabel} ({Name})").Trim();
            DriveType = driveInfo.DriveType;
            AvailableFreeSpace = driveInfo.AvailableFreeSpace;
            DriveFormat = driveInfo.DriveFormat;
            DriveType = driveInfo.DriveType;
            IsReady = driveInfo.IsReady;
            RequiredFreeSpace = driveInfo.RequiredFreeSpace;
            TotalFreeSpace = driveInfo.TotalFreeSpace;
            TotalSize = driveInfo.TotalSize;
            // Integer division by 1,073,741,824 truncates, so 268,435,456,000 bytes give 250 and
            // 1,610,612,736 bytes give 1, not 1.5.
            RequiredFreeSpaceInGB = (int)(RequiredFreeSpace / (1024 * 1024 * 1024));
        }

        public string DisplayName { get; set; }

        public long AvailableFreeSpace { get; set; }

        public string DriveFormat { get; set; }

        public DriveType DriveType { get; set; }

        public bool IsReady { get; set; }

        public string Name { get; set; }

        public long RequiredFreeSpace { get; set; }

        public long TotalFreeSpace { get; set; }

        public long TotalSize { get; set; }

        public string VolumeLabel { get; set; }

        public int RequiredFreeSpaceInGB { get; set; }
    }

    /// <summary>
    /// Node used both in the breadcrumb and in the child listing. FullPath is the value the service
    /// is queried with when the node is opened.
    /// </summary>
    public class FolderInfoVm
    {
        private FolderInfo _folderInfo;

        public void LoadModel(FolderInfo folderInfo)
        {
            _folderInfo = folderInfo;

            Name = folderInfo.Name;
            FullPath = folderInfo.FullPath;

        }

        public string FullPath { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public DelegateCommand<FolderInfoVm> LoadSubFolderCommand { get; set; }
    }
}
