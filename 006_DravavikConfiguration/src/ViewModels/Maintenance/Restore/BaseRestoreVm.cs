/*
 * View-model base for choosing a backup to restore. It keeps a cached list of backup records from
 * the backup service, holds the selected and uploaded-file state that the UI binds to, and sets up
 * an error dialog that subclasses fill in and show. When the user picks the "upload" placeholder
 * entry, the selection is not changed and the overridable BrowseFileDialog runs instead. It also
 * provides a helper that reads a timestamp out of a backup file name.
 */
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Dravavik.Configuration.ViewModels.Maintenance.Restore
{
    public class BaseRestoreVm : ChangeNotifier
    {
        private IBackupService _backupService;
        /// <summary>
        /// Error dialog shared with subclasses, which set its Content before showing it; both OK
        /// and Cancel only hide it.
        /// </summary>
        protected DialogVm _confirmationDialogVm;
        private DelegateCommand _clearUploadedFileCommand;
        private BackupInfoVm _selectedBackupFile;
        private string _uploadedBackupFileDisplayName;
        private bool _uploadedBackupFileSuccess;

        /// <summary>
        /// Cache of backup records; ReloadBackupInfo replaces its contents in place, so callers
        /// should pass it a copy, never this list itself.
        /// </summary>
        protected List<BackupInfo> _backupsInfoList = new List<BackupInfo>();
        private ObservableCollection<BackupInfoVm> _backupFilesList = new ObservableCollection<BackupInfoVm>();

        public BaseRestoreVm(IBackupService backupService)
        {
            _backupService = backupService;

            _confirmationDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 300,
                ShowHeader = true,
                ShowActionButtons = false,
                Header = "Error",
                OkCommand = new DelegateCommand(() =>
                {
                    HideDialog(_confirmationDialogVm);
                }),
                CancelCommand = new DelegateCommand(() =>
                {
                    HideDialog(_confirmationDialogVm);
                })
            };
        }

        protected virtual void BrowseFileDialog()
        {
        }

        /// <summary>
        /// Uses the given list unless it is null or the cache is still empty, in which case it
        /// fetches from the service, so the first load always hits the service. A failed fetch is
        /// swallowed and the cache keeps its previous contents.
        /// </summary>
        protected async Task ReloadBackupInfo(List<BackupInfo> backupInfos)
        {
            try
            {
                if (backupInfos == null || !_backupsInfoList.Any())
                {
                    backupInfos = await _backupService.GetBackupInfo();
                }
                // A null result from the service leaves the cache untouched rather than emptying
                // it.
                if (backupInfos != null)
                {
                    _backupsInfoList.Clear();
                    _backupsInfoList.AddRange(backupInfos);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Created on first access; Prism re-queries CanExecute whenever UploadedBackupFileSuccess
        /// raises a change, so the command is enabled only after a successful upload.
        /// </summary>
        public DelegateCommand ClearUploadedFileCommand
        {
            get => _clearUploadedFileCommand ??= new DelegateCommand(ExecuteClearUploadedFileCommand)
                .ObservesCanExecute(() => UploadedBackupFileSuccess);
        }

        protected virtual void ExecuteClearUploadedFileCommand()
        {
            UploadedBackupFileSuccess = false;
            UploadedBackupFileDisplayName = null;
        }

        public ObservableCollection<BackupInfoVm> BackupFilesList
        {
            get => _backupFilesList;
            set
            {
                SetProperty(ref _backupFilesList, value);
            }
        }

        public BackupInfoVm SelectedBackupFile
        {
            get => _selectedBackupFile;
            set
            {
                // Choosing the upload placeholder (matched by its localized name) opens the file
                // picker and keeps the previous selection; a null value does not match and is
                // stored normally.
                if (string.Equals(value?.DisplayName, _localeService.GetLocaleString(RestoreConfigVm.UpdloadBackupFileName)))
                {
                    BrowseFileDialog();
                    return;
                }
                SetProperty(ref _selectedBackupFile, value);
            }
        }

        public string UploadedBackupFileDisplayName
        {
            get => _uploadedBackupFileDisplayName;
            set
            {
                SetProperty(ref _uploadedBackupFileDisplayName, value);
            }
        }

        public bool UploadedBackupFileSuccess
        {
            get => _uploadedBackupFileSuccess;
            set
            {
                SetProperty(ref _uploadedBackupFileSuccess, value);
            }
        }

        /// <summary>
        /// The base name's text after its first dot must match "yyyyMMdd.HHmmss", as in a name
        /// shaped like "prefix.yyyyMMdd.HHmmss.zip". With no dot, IndexOf returns -1 and the whole
        /// base name is parsed; any other shape makes ParseExact throw FormatException.
        /// </summary>
        protected static DateTime GetDateTime(string filename)
        {
            string baseStr = Path.GetFileNameWithoutExtension(filename);

            var dotIndex = baseStr.IndexOf(".");

            var timeString = baseStr.Substring(dotIndex + 1);

            var format = "yyyyMMdd.HHmmss";
            var provider = CultureInfo.InvariantCulture;

            return DateTime.ParseExact(timeString, format, provider);
        }
    }
}
