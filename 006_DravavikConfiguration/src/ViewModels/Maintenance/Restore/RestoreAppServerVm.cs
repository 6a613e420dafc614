/*
 * Restore view-model for the application server. LoadModel fills the backup list with a "select"
 * placeholder first, the cached backups in reverse order, and an "upload" placeholder last, then
 * records the initial selection as the baseline for change tracking. Picking the upload entry
 * opens a ZIP file picker, uploads the file, and reloads from the service with the uploaded backup
 * selected. An error from the upload or an exception is shown in the inherited dialog. GetModel
 * turns the current choice into a restore payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Application = System.Windows.Application;
using Dravavik.Common.Services;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Maintenance.Restore
{
    public class RestoreAppServerVm : BaseRestoreVm
    {
        private IBackupService _backupService;
        private IFileService _fileService;
        private BackupInfoVm _selectBackup;
        private BackupInfoVm _uploadBackupFile;

        public RestoreAppServerVm(IBackupService backupService, IFileService fileService) : base(backupService)
        {
            _backupService = backupService;
            _fileService = fileService;
        }

        /// <summary>
        /// selectedFileName picks an entry by case-insensitive DisplayName; when null, the "select"
        /// placeholder becomes the selection. For a cache [A, B, C] the list becomes [Select, C, B,
        /// A, Upload].
        /// </summary>
        public async Task LoadModel(List<BackupInfo> backupInfos, string selectedFileName = null)
        {
            ClearRegistries();
            ResetChangeStatus();

            _selectBackup = new BackupInfoVm()
            {
                DisplayName = _localeService.GetLocaleString(RestoreConfigVm.SelectBackupName),
            };

            _uploadBackupFile = new BackupInfoVm()
            {
                DisplayName = _localeService.GetLocaleString(RestoreConfigVm.UpdloadBackupFileName),
            };
            await ReloadBackupInfo(backupInfos);

            // Deferred projection: the view-models are only built when Any and Reverse enumerate
            // it inside the dispatcher callback.
            var backupFileList = _backupsInfoList.Select(x => { var vm = new BackupInfoVm(); vm.LoadModel(_backupService, _fileService, x); return vm; });

            // List changes and the change-tracking baseline run on the UI dispatcher because the
            // collection is bound to the view.
            await Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                BackupFilesList.Clear();
                BackupFilesList.Add(_selectBackup);
                if (backupFileList?.Any() == true)
                {
                    BackupFilesList.AddRange(backupFileList.Reverse());
                }
                BackupFilesList.Add(_uploadBackupFile);

                SelectedBackupFile = selectedFileName == null ? BackupFilesList.First() : BackupFilesList.FirstOrDefault(b => b.DisplayName.Equals(selectedFileName, StringComparison.OrdinalIgnoreCase));
                UploadedBackupFileSuccess = false;

                // Must come after the selection and flag are set so the captured baseline reflects
                // the freshly loaded state.
                RegisterProp();
            });
        }

        /// <summary>
        /// Snapshots the current values; each registered lambda reports a change once the property
        /// differs from its snapshot, by reference for SelectedBackupFile.
        /// </summary>
        private void RegisterProp()
        {
            var toSelectedBackupFile = SelectedBackupFile;
            RegisterProp(nameof(SelectedBackupFile), () => toSelectedBackupFile != SelectedBackupFile);

            var toUploadedBackupFileSuccess = UploadedBackupFileSuccess;
            RegisterProp(nameof(UploadedBackupFileSuccess), () => toUploadedBackupFileSuccess != UploadedBackupFileSuccess);
        }

        /// <summary>
        /// After an upload, the entry whose DisplayName equals the formatted upload time is used
        /// instead of the selection. The chosen entry must have a server of type ApplicationServer,
        /// whose SystemUniqueId goes into the payload.
        /// </summary>
        public RestoreAppServerPayload GetModel()
        {
            var selectedBackup = UploadedBackupFileSuccess
                ? BackupFilesList.FirstOrDefault(b => b.DisplayName == UploadedBackupFileDisplayName)
                : SelectedBackupFile;

            return new RestoreAppServerPayload()
            {
                BackupId = selectedBackup.BackupId,
                SystemUniqueId = selectedBackup.Servers.FirstOrDefault(s => s.Server.ServerType == AppliedServerType.ApplicationServer).Server.SystemUniqueId
            };
        }

        protected override void ExecuteClearUploadedFileCommand()
        {
            base.ExecuteClearUploadedFileCommand();
            // ToList passes a copy because ReloadBackupInfo clears the cache before adding the
            // argument's items; passing the cache itself would empty it. The reload is not
            // awaited.
            LoadModel(_backupsInfoList?.ToList());
        }

        /// <summary>
        /// async void, so every failure has to be caught here; the catch also turns the spinner off
        /// in case the upload threw midway.
        /// </summary>
        protected override async void BrowseFileDialog()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    InitialDirectory = FileService.GetDownloadsFolderPath(),
                    Title = "Open",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = ".zip",
                    Filter = "ZIP files|*.zip",
                    RestoreDirectory = true,
                    Multiselect = false,
                };

                var fileDialog = openFileDialog.ShowDialog();
                if (fileDialog == DialogResult.OK)
                {
                    ShowSpinner = true;
                    var result = await _backupService.UploadBackupFile(openFileDialog.FileName);
                    ShowSpinner = false;

                    if (result?.Error != null)
                    {
                        // A localized text keyed by the error code is preferred, and the server's
                        // raw message is the fallback.
                        var message = _localeService.GetLocaleString(result.Error.Code.ToString()) ?? result.Error.Message;
                        _confirmationDialogVm.Content = new AlertVm() { Content = message, IsCancelVisible = false };
                        ShowDialog(_confirmationDialogVm);
                    }
                    else
                    {
                        var uploadedFileDate = GetDateTime(openFileDialog.FileName);
                        // ParseExact yields an Unspecified kind, which ToLocalTime treats as UTC,
                        // so the file-name stamp is read as UTC and shown in local time.
                        uploadedFileDate = uploadedFileDate.ToLocalTime();
                        UploadedBackupFileDisplayName = uploadedFileDate.ToString("MMM dd yyyy, HH:mm:ss");

                        // A null list forces a fresh fetch so the newly uploaded backup appears,
                        // and the formatted time selects it.
                        await LoadModel(null, UploadedBackupFileDisplayName);

                        // Set after LoadModel, which resets the flag and snapshots it as false, so
                        // this registers as a change and enables the clear command.
                        UploadedBackupFileSuccess = true;
                    }

                }
                else
                {
                    // On cancel, rebuilding from a copy of the cache resets the selection to the
                    // "select" placeholder.
                    LoadModel(_backupsInfoList?.ToList());
                }

            }
            catch (Exception ex)
            {
                ShowSpinner = false;
                _confirmationDialogVm.Content = new AlertVm() { Content = ex.Message, IsCancelVisible = false };
                ShowDialog(_confirmationDialogVm);
            }
        }
    }
}
