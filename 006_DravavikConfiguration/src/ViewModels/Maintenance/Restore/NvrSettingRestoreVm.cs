/*
 * Prepares a restore of NVR settings from a backup. LoadModel turns the backup records into view
 * models and lists each distinct NVR found in them, keeping only NVRs whose Status is empty rather
 * than the default Offline text. Choosing an NVR in SelectedNvr rebuilds the backup list for that
 * NVR's host. The list has a leading select placeholder, the matching backups in reverse of their
 * loaded order, and a trailing upload placeholder. BrowseFileDialog uploads a zip, reloads the
 * backups and tries to select the uploaded one by its display name. GetModel then turns the final
 * choice into a payload holding the backup id and the NVR's system id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Services;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Maintenance.Restore
{
    public class NvrSettingRestoreVm : BaseRestoreVm
    {
        private readonly IBackupService _backupService;
        private readonly IFileService _fileService;

        private List<NvrWithStatusVM> _nvrListWithStatus;
        private List<BackupInfoVm> _backupsInfoVmList;
        private BackupInfoVm _selectBackup;
        private BackupInfoVm _uploadBackupFile;
        private ObservableCollection<ServerVm> nvrList = new ObservableCollection<ServerVm>();
        private ServerVm selectedNvr;
        private ServerVm _selectNvr;

        public NvrSettingRestoreVm(IBackupService backupService, IFileService fileService) : base(backupService)
        {
            _backupService = backupService;
            _fileService = fileService;
        }

        /// <summary>
        /// Each call creates new placeholder entries and replaces the NVR status list. The NVR
        /// collection is rebuilt on the UI dispatcher because it is bound to the view.
        /// </summary>
        public async Task LoadModel(List<NvrWithStatusVM> nvrList, List<BackupInfo> backupInfos)
        {
            _selectBackup = new BackupInfoVm { DisplayName = _localeService.GetLocaleString(RestoreConfigVm.SelectBackupName) };
            _uploadBackupFile = new BackupInfoVm { DisplayName = _localeService.GetLocaleString(RestoreConfigVm.UpdloadBackupFileName) };
            _selectNvr = new ServerVm { DisplayName = _localeService.GetLocaleString(RestoreConfigVm.SelectNvr) };
            _nvrListWithStatus = nvrList;

            var backedUpServers = await ReloadBackupInfoReturnBackedUpServerList(backupInfos);

            await System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                NvrList.Clear();
                NvrList.Add(_selectNvr);
                if (backedUpServers?.Any() ?? false)
                {
                    var nvrServersList = backedUpServers.Where(bu =>
                    {
                        // A backed-up server counts only when an NVR with an empty Status has an
                        // Id whose string form equals the server's ServerId.
                        return _nvrListWithStatus.Any(n => n.Status == string.Empty && n.Nvr.Id.ToString() == bu.Server.ServerId);
                    });
                    if (nvrServersList != null && nvrServersList.Any())
                    {
                        NvrList.AddRange(nvrServersList.OrderBy(l => l.DisplayName));
                    }
                }

                // The placeholder has no Server set, so this picks the first real NVR
                // alphabetically. If there is none the result is null, and the setter's refresh
                // leaves the backup list empty.
                SelectedNvr = NvrList.FirstOrDefault(s => s.Server != null);
            });
        }

        /// <summary>
        /// The base ReloadBackupInfo refreshes _backupsInfoList, which is then projected into
        /// _backupsInfoVmList. The NVR list is collected as a side effect of that projection.
        /// Servers are deduplicated by OriginalServerHost, and the first one seen wins: two backups
        /// of the same host give one entry.
        /// </summary>
        private async Task<List<ServerVm>> ReloadBackupInfoReturnBackedUpServerList(List<BackupInfo> backupInfos)
        {
            await ReloadBackupInfo(backupInfos);

            var backedUpServers = new List<ServerVm>();
            _backupsInfoVmList = _backupsInfoList?.Select(x =>
            {
                var vm = new BackupInfoVm();
                vm.LoadModel(_backupService, _fileService, x);

                // Check all backup servers, and add unique NVR servers to backedUpServers
                if (x.Servers?.Any() ?? false)
                {
                    x.Servers.ForEach((s) =>
                    {
                        // Only NVR entries with both a host and an id qualify. Other server types
                        // in the same backup are ignored here.
                        if (s.ServerType == AppliedServerType.NVR && s.ServerHost != null && s.ServerId != null)
                        {
                            var serverVm = new ServerVm();
                            serverVm.LoadModel(s);
                            if (!backedUpServers.Any(b => b.Server.OriginalServerHost == s.OriginalServerHost))
                            {
                                backedUpServers.Add(serverVm);
                            }
                        }
                    });
                }

                return vm;
            })?.ToList();

            return backedUpServers;
        }

        /// <summary>
        /// The change registries are cleared first so that old tracking does not survive the
        /// rebuild. _backupsInfoVmList must already be loaded, because it is enumerated without a
        /// null check once a real NVR is given.
        /// </summary>
        private void RefreshBackupListForSelectedNvr(ServerVm server, string selectedFileName = null)
        {
            ClearRegistries();
            ResetChangeStatus();

            BackupFilesList.Clear();
            if (server?.Server == null)
            {
                return;
            }

            // the dummy selector
            BackupFilesList.Add(_selectBackup);

            // add backups that match server ip and port
            var filteredBackups = _backupsInfoVmList
                .Select(backup =>
                {
                    // Backups are matched by OriginalServerHost, the same key used for
                    // deduplication, not by server id.
                    if (backup.Servers.Any(s => s.Server.OriginalServerHost == server.Server.OriginalServerHost))
                    {
                        return backup;
                    }
                    return null;
                })
                .Where(k => k != null)
                .Reverse()
                .ToList();
            if (filteredBackups != null && filteredBackups.Any())
            {
                BackupFilesList.AddRange(filteredBackups);
            }

            // add at the end the uploaded dummy
            BackupFilesList.Add(_uploadBackupFile);
            // Without a name the select placeholder is chosen. With a name the match ignores case,
            // and if nothing matches SelectedBackupFile becomes null.
            SelectedBackupFile = selectedFileName == null ? BackupFilesList.First() : BackupFilesList.FirstOrDefault(b => b.DisplayName.Equals(selectedFileName, StringComparison.OrdinalIgnoreCase));

            // The upload flag is reset here, so BrowseFileDialog must set it only after calling
            // this method.
            UploadedBackupFileSuccess = false;

            // The tracking baseline is taken after the new selection is made, so only later user
            // changes count as changes.
            RegisterProp();
        }
        /// <summary>
        /// Current values are captured in locals so each registered check compares the live
        /// property against the value at registration time.
        /// </summary>
        private void RegisterProp()
        {
            var selectedB = SelectedBackupFile;
            RegisterProp(nameof(SelectedBackupFile), () => selectedB != SelectedBackupFile);

            var uploadSuccess = UploadedBackupFileSuccess;
            RegisterProp(nameof(UploadedBackupFileSuccess), () => uploadSuccess != UploadedBackupFileSuccess);
        }
        /// <summary>
        /// After a successful upload the backup is looked up by the uploaded display name;
        /// otherwise the selected entry is used. Both paths read BackupId from the result, and the
        /// payload's system id comes from SelectedNvr.
        /// </summary>
        public RestoreAppServerPayload GetModel()
        {
            var backup = UploadedBackupFileSuccess ? BackupFilesList.FirstOrDefault(b => b.DisplayName == UploadedBackupFileDisplayName) : SelectedBackupFile;
            return new RestoreAppServerPayload
            {
                BackupId = backup.BackupId,
                SystemUniqueId = SelectedNvr.Server.SystemUniqueId
            };
        }

        protected override async void BrowseFileDialog()
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    InitialDirectory = FileService.GetDownloadsFolderPath(),
                    Title = "Open",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = ".zip",
                    Filter = "ZIP files|*.zip",
                    RestoreDirectory = true,
                    Multiselect = false
                };

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ShowProgressSpinner();
                    var response = await _backupService.UploadBackupFile(openFileDialog.FileName);
                    HideProgressSpinner();

                    if (response?.Error != null)
                    {
                        // The error code is first looked up as a locale key, and the server's own
                        // message is used when no translation exists.
                        var msg = _localeService.GetLocaleString(response.Error.Code.ToString()) ?? response.Error.Message;
                        _confirmationDialogVm.Content = new AlertVm { Content = msg, IsCancelVisible = false };
                        ShowDialog(_confirmationDialogVm);
                        return;
                    }

                    // The following refresh reselects the backup by this exact text. It therefore
                    // has to equal the DisplayName that the uploaded backup's view model ends up
                    // with.
                    UploadedBackupFileDisplayName = GetDateTime(openFileDialog.FileName).ToLocalTime().ToString("MMM dd yyyy, HH:mm:ss");

                    // Passing null makes the base reload fetch the backup list again, so the
                    // just-uploaded file appears.
                    await ReloadBackupInfoReturnBackedUpServerList(null);
                    RefreshBackupListForSelectedNvr(SelectedNvr, UploadedBackupFileDisplayName);

                    // The upload is accepted only if the chosen backup contains a server whose
                    // ServerId equals the selected NVR's. Otherwise the user is warned and the
                    // list falls back to the placeholder.
                    if (SelectedBackupFile != null && SelectedBackupFile.Servers.Any(s => s.Server.ServerId == SelectedNvr.Server.ServerId))
                    {
                        UploadedBackupFileSuccess = true;
                    }
                    else
                    {
                        _confirmationDialogVm.Content = new AlertVm { Content = _localeService.GetLocaleString("restore__backup_file_isnt_contains_selected_device_backup"), OkContent = _localeService.GetLocaleString("cancel"), IsCancelVisible = false };
                        ShowDialog(_confirmationDialogVm);
                        RefreshBackupListForSelectedNvr(SelectedNvr, null);
                    }
                }
                else
                {
                    // A cancelled dialog also resets the list, leaving the upload placeholder
                    // unselected.
                    RefreshBackupListForSelectedNvr(SelectedNvr, null);
                }
            }
            catch (Exception ex)
            {
                // The spinner is hidden here too, because an exception thrown during the upload
                // would skip the earlier hide call.
                HideProgressSpinner();
                _confirmationDialogVm.Content = new AlertVm { Content = ex.Message, IsCancelVisible = false };
                ShowDialog(_confirmationDialogVm);
            }
        }
        protected override void ExecuteClearUploadedFileCommand()
        {
            base.ExecuteClearUploadedFileCommand();
            // The reload is started without being awaited and reuses the backup records already
            // held, so no new fetch happens.
            LoadModel(_nvrListWithStatus, _backupsInfoList?.ToList());
        }
        public ObservableCollection<ServerVm> NvrList
        {
            get => nvrList;
            set => SetProperty(ref nvrList, value);
        }
        public ServerVm SelectedNvr
        {
            get => selectedNvr;
            // The refresh runs on every assignment, even when the same NVR is set again, which
            // resets the backup selection.
            set
            {
                SetProperty(ref selectedNvr, value);
                RefreshBackupListForSelectedNvr(selectedNvr);
            }
        }
    }
}
