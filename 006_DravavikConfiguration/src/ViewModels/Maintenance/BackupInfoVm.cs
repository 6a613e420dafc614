using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Maintenance;

/// <summary>
/// One backup file of the server, as the backup list and the restore pages show it; the restore
/// pages' placeholders ("select a backup", "upload a file") carry only a DisplayName.
/// </summary>
public class BackupInfoVm : ChangeNotifier
{
    private IBackupService _backupService;
    private IFileService _fileService;
    private string _displayName;
    private ICommand _downloadCommand;

    public BackupInfo Model { get; private set; }

    public string DisplayName
    {
        get => _displayName;
        set => SetProperty(ref _displayName, value);
    }

    public string BackupId => Model?.BackupId;

    public DateTime Time => Model?.Time ?? default;

    /// <summary>
    /// The servers the file holds a backup of.
    /// </summary>
    public List<ServerVm> Servers { get; private set; } = new();

    public void LoadModel(IBackupService backupService, IFileService fileService, BackupInfo model)
    {
        _backupService = backupService;
        _fileService = fileService;
        Model = model;
        DisplayName = model?.Name;
        Servers = model?.Servers?.Select(s =>
        {
            var serverVm = new ServerVm();
            serverVm.LoadModel(s);
            return serverVm;
        }).ToList() ?? new List<ServerVm>();
    }

    /// <summary>
    /// Fetches the file from the server and writes it, under its name, into the folder the user picks.
    /// </summary>
    public ICommand DownloadCommand => _downloadCommand ??= new DelegateCommand(ExecuteDownloadCommand, () => BackupId != null);

    private async void ExecuteDownloadCommand()
    {
        var content = await _backupService.DownladBackupFile(BackupId);
        if (content == null)
            return;

        // The user picks the folder; cancelling the dialog keeps nothing.
        var folder = _fileService.GetFolderPath();
        if (folder == null)
            return;

        File.WriteAllBytes(_fileService.GetUniqueFilePath(folder, Model.Name ?? BackupId), content);
    }
}
