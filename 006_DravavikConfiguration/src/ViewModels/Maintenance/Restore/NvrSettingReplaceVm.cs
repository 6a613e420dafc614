/*
 * Drives the replace-NVR restore form: the user picks an offline NVR, picks or uploads a backup
 * that contains it, and enters the address and credentials of the new NVR. LoadModel builds the
 * NVR list and turns backups into view models. Setting SelectedNvr rebuilds BackupFilesList; when
 * a real NVR is selected, that list begins with a "select backup" placeholder and ends with an
 * "upload backup file" entry. BrowseFileDialog uploads a zip and rebuilds the list around the
 * uploaded backup. Change tracking is set up again by RegisterProp after each rebuild, and
 * GetModel turns the final selection and NewNvr into a ReplaceNvrPayload.
 */
#region using
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.Helpers;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Dravavik.Common.Services;
using Dravavik.Common.Extensions;
#endregion

// ReSharper disable once CheckNamespace
namespace Dravavik.Configuration.ViewModels.Maintenance.Restore;

public class NvrSettingReplaceVm : BaseRestoreVm
{
    private IBackupService _backupService;
    private IFileService _fileService;
    private List<NvrWithStatusVM> _nvrListWithStatus;
    private List<BackupInfoVm> _backupsInfoVmList;
    /// <summary>
    /// _selectBackup, _uploadBackupFile and _selectNvr are placeholder entries carrying only a
    /// localized DisplayName, and IsValidSelectedBackupFile relies on where the backup placeholders
    /// sit in the list.
    /// </summary>
    private BackupInfoVm _selectBackup;
    private BackupInfoVm _uploadBackupFile;
    private NvrWithStatusVM _selectNvr;
    private ObservableCollection<NvrWithStatusVM> _nvrList = new();
    private NvrWithStatusVM _selectedNvr;
    private NvrVm _newNvr;
    public NvrSettingReplaceVm(IBackupService backupService, IFileService fileService) : base(backupService)
    {
        TrackErrors = true;
        _backupService = backupService;
        _fileService = fileService;
        NewNvr = new NvrVm();
    }

    public async Task LoadModel(List<NvrWithStatusVM> nvrList, List<BackupInfo> backupInfos)
    {
        // Earlier registrations are cleared here because RegisterProp at the end registers again
        // against the freshly loaded values.
        ClearRegistries();
        ResetChangeStatus();

        // The two backup placeholders are recreated on every load, whereas ??= creates the NVR
        // placeholder only on the first load and reuses that instance afterwards.
        _selectBackup = new BackupInfoVm()
        {
            DisplayName = _localeService.GetLocaleString(RestoreConfigVm.SelectBackupName)
        };

        _uploadBackupFile = new BackupInfoVm()
        {
            DisplayName = _localeService.GetLocaleString(RestoreConfigVm.UpdloadBackupFileName)
        };
        _selectNvr ??= new NvrWithStatusVM(null)
        {
            DisplayName = _localeService.GetLocaleString(RestoreConfigVm.SelectNvr)
        };

        _nvrListWithStatus = nvrList;

        // Backups are converted before the UI work so the SelectedNvr assignment below, which
        // rebuilds BackupFilesList, reads the new _backupsInfoVmList.
        await ReloadBackupInfoReturnBackedUpServerList(backupInfos);

        await System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
        {
            NvrList.Clear();
            NvrList.Add(_selectNvr);
            if (_nvrListWithStatus?.Any() == true)
            {
                // Only NVRs whose Status is exactly "Offline" (case-sensitive) are offered as the
                // device to replace, sorted by DisplayName after the placeholder.
                var nvrs = _nvrListWithStatus
                    .Where(n => n.Status == "Offline")
                    .OrderBy(l => l.DisplayName).ToList();
                NvrList.AddRange(nvrs);
            }

            // Skips the placeholder at index 0 and selects the first real NVR; with no offline
            // NVRs this is null and the setter's refresh leaves BackupFilesList empty. Example:
            // offline NVRs "B" and "A" give [placeholder, A, B] and select A.
            SelectedNvr = NvrList.FirstOrDefault(n => n.Nvr != null);
            // NewNvr is reloaded with null before RegisterProp registers it, so its tracking
            // starts from that state.
            NewNvr.LoadModel(null);
            RegisterProp();
        });
    }

    private async Task ReloadBackupInfoReturnBackedUpServerList(List<BackupInfo> backupInfos)
    {
        await ReloadBackupInfo(backupInfos);
        var backedUpServers = new List<ServerVm>();
        // Wraps each BackupInfo in a BackupInfoVm loaded with both services; when the inherited
        // _backupsInfoList is null, _backupsInfoVmList becomes null as well.
        _backupsInfoVmList = _backupsInfoList?.Select(x =>
        {
            var dto = new BackupInfoVm();
            dto.LoadModel(_backupService, _fileService, x);
            if (x.Servers?.Any() == true)
            {
                x.Servers.ForEach(s =>
                {
                    if (s.ServerType != AppliedServerType.NVR || s.ServerHost == null || s.ServerId == null)
                    {
                        return;
                    }

                    var vm = new ServerVm();
                    vm.LoadModel(s);

                    if (!backedUpServers.Any(b => b.Server.OriginalServerHost == s.OriginalServerHost))
                    {
                        backedUpServers.Add(vm);
                    }

                });
            }
            return dto;
        }).ToList();
    }

    private void RefreshBackupListForSelectedNvr(NvrWithStatusVM nvr, string selectedFileName = null)
    {
        // A rebuilt list makes the previous snapshots meaningless, so registrations are cleared
        // here and registered again by RegisterProp at the end.
        ClearRegistries();
        ResetChangeStatus();

        BackupFilesList.Clear();
        // With no real NVR (null, or the placeholder whose Nvr is null) the list stays empty and
        // nothing is registered.
        if (nvr?.Nvr == null)
        {
            return;
        }

        BackupFilesList.Add(_selectBackup);
        // A backup qualifies when any of its servers has an OriginalServerHost equal to the NVR's
        // endpoint host; the matches are then listed in reverse of their _backupsInfoVmList order.
        var backupFiles = _backupsInfoVmList
            .Select(backup =>
            {
                var contains = backup.Servers.Any(s => s.Server.OriginalServerHost == nvr.Nvr.EndPoint.Host);
                return contains ? backup : null;
            }).Where(k => k != null).Reverse().ToList();

        if (backupFiles != null && backupFiles.Any())
        {
            BackupFilesList.AddRange(backupFiles);
        }

        // With N matching backups the list holds N + 2 items: index 0 and index N + 1 are the two
        // placeholders.
        BackupFilesList.Add(_uploadBackupFile);
        // Without a file name the placeholder is selected; with one, the first entry whose
        // DisplayName matches ignoring case is selected, or null when none does.
        SelectedBackupFile = selectedFileName == null ?
            BackupFilesList.First() :
            BackupFilesList.FirstOrDefault(b => b.DisplayName.Equals(selectedFileName, StringComparison.OrdinalIgnoreCase));
        // BrowseFileDialog sets this back to true only after this rebuild, and only when the
        // uploaded backup contains the selected NVR.
        UploadedBackupFileSuccess = false;
        RegisterProp();
    }

    private void RegisterProp()
    {
        // The lambdas compare live values with the snapshots captured here; SelectedBackupFile
        // counts as changed only when it differs from its snapshot and is not null.
        var sbf = SelectedBackupFile;
        RegisterProp("SelectedBackupFile", () => sbf != SelectedBackupFile && SelectedBackupFile != null);
        var uploadedBackupFileSuccess = UploadedBackupFileSuccess;
        RegisterProp("UploadedBackupFileSuccess", () => uploadedBackupFileSuccess != UploadedBackupFileSuccess);
        RegisterObject(NewNvr);
    }
    public ReplaceNvrPayload GetModel()
    {
        // After a successful upload the payload uses the list entry whose DisplayName equals
        // UploadedBackupFileDisplayName; otherwise it uses the current selection.
        var backupFile = UploadedBackupFileSuccess
            ? BackupFilesList.FirstOrDefault(b => b.DisplayName == UploadedBackupFileDisplayName)
            : SelectedBackupFile;

        var restoreAppServerPayload = new RestoreAppServerPayload
        {
            BackupId = backupFile!.BackupId,
            SystemUniqueId = SelectedNvr.Nvr.SystemUniqueId
        };

        // Password carries an HTTP Basic authorization value, "Basic " followed by the Base64 of
        // the UTF-8 text "user:password"; for example user "admin" and password "x" give "Basic "
        // + Base64("admin:x"). The endpoint is always sent as unsecured IPv4.
        var model = new ReplaceNvrPayload
        {
            BackedupNVR = restoreAppServerPayload,
            Target = new Target
            {
                Credentials = new Credentials
                {
                    Username = NewNvr.UserName,
                    Password = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(NewNvr.UserName + ":" + NewNvr.Password))
                },
                EndPoint = new EndPoint
                {
                    Host = NewNvr.IpAddress,
                    Port = NewNvr.Port,
                    Secured = false,
                    Version = Dravavik.Common.Models.Resources.IpVersion.IPv4
                }
            }
        };
        return model;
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
                // If the upload throws, the exception is caught below, the spinner is hidden
                // and the error is shown.
                var responseModel = await _backupService.UploadBackupFile(openFileDialog.FileName);
                HideProgressSpinner();
                if (responseModel?.Error != null)
                {
                    // A localized message is looked up by the error code, and the server's own
                    // message is used when that lookup returns null.
                    var errorString = _localeService.GetLocaleString(responseModel.Error.Code.ToString()) ?? responseModel.Error.Message;
                    _confirmationDialogVm.Content = new AlertVm()
                    {
                        Content = errorString,
                        IsCancelVisible = false
                    };

                    ShowDialog(_confirmationDialogVm);
                }
                else
                {
                    // The display name comes from the date GetDateTime extracts from the file
                    // path, converted to local time; the rebuilt list is then searched for an
                    // entry with this exact display name.
                    UploadedBackupFileDisplayName = BaseRestoreVm.GetDateTime(openFileDialog.FileName).ToLocalTime().ToString("MMM dd yyyy, HH:mm:ss");
                    await ReloadBackupInfoReturnBackedUpServerList(null);
                    RefreshBackupListForSelectedNvr(SelectedNvr, UploadedBackupFileDisplayName);
                    // The upload is accepted only if the preselected backup has a server whose
                    // ServerId equals the selected NVR's Id as a string; otherwise the user is
                    // told and the placeholder is selected again.
                    if (SelectedBackupFile != null && SelectedBackupFile.Servers.Any(s => s.Server.ServerId == SelectedNvr.Nvr.Id.ToString()))
                    {
                        UploadedBackupFileSuccess = true;
                    }
                    else
                    {
                        _confirmationDialogVm.Content = new AlertVm()
                        {
                            Content = _localeService.GetLocaleString("restore__backup_file_isnt_contains_selected_device_backup"),
                            OkContent = _localeService.GetLocaleString("cancel"),
                            IsCancelVisible = false
                        };
                        ShowDialog(_confirmationDialogVm);
                        RefreshBackupListForSelectedNvr(SelectedNvr, null);
                    }
                }

            }
            else
            {
                // Cancelling the dialog also rebuilds the list with the placeholder selected,
                // dropping any earlier choice.
                RefreshBackupListForSelectedNvr(SelectedNvr, null);
            }
        }
        catch (Exception ex)
        {
            HideProgressSpinner();
            _confirmationDialogVm.Content = new AlertVm()
            {
                Content = ex.Message,
                IsCancelVisible = false
            };
            ShowDialog(_confirmationDialogVm);
        }
    }

    protected override void ExecuteClearUploadedFileCommand()
    {
        base.ExecuteClearUploadedFileCommand();
        // Reloads everything from the stored NVR list and a copy of the current backup list, which
        // resets the selections.
        LoadModel(_nvrListWithStatus, _backupsInfoList?.ToList());
    }

    public bool IsValidSelectedBackupFile()
    {
        // Valid means neither placeholder: index 0 is "select backup" and the last index is
        // "upload backup file". Example: with two matching backups the list has four items, and
        // only indexes 1 and 2 pass.
        var selectedBackupFileIndex = BackupFilesList.IndexOf(SelectedBackupFile);
        return selectedBackupFileIndex != 0 && selectedBackupFileIndex != BackupFilesList.Count - 1;
    }

    public ObservableCollection<NvrWithStatusVM> NvrList
    {
        get => _nvrList;
        set => SetProperty(ref _nvrList, value);
    }

    public NvrWithStatusVM SelectedNvr
    {
        get => _selectedNvr;
        set
        {
            // The backup list is rebuilt on every assignment, including the same value, because
            // the SetProperty result is not checked.
            SetProperty(ref _selectedNvr, value);
            RefreshBackupListForSelectedNvr(_selectedNvr);
        }
    }

    public NvrVm NewNvr
    {
        get => _newNvr;
        set => SetProperty(ref _newNvr, value);
    }
}
