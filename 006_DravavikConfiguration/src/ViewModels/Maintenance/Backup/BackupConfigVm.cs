/*
 * Backs the Backup settings section: it loads the saved backup model and the list of existing
 * backup files from the backup service, shows them as editable properties, and writes them back as
 * a save model. Load captures the loaded values as baselines through RegisterProp, so later edits
 * are compared against them to drive the section's change status. A shared dialog view model picks
 * the backup location; its add command copies the chosen drive or folder, plus any network
 * credentials, into this view model. Save, Reset and the backup-now command all finish by calling
 * Load again to refresh the shown state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Maintenance.Backup;
/// <summary>
/// Settings section for scheduled and manual backups, placed second in the Maintenance category.
/// </summary>
internal class BackupConfigVm : ConfigSectionBaseVm
{
    private readonly IBackupService _backupService;
    private readonly IFileService _fileService;
    private readonly DialogVm _dialogVm;
    private readonly BackupDialogVm _backupDialogVm;
    private BackupModel _backupSettings;
    private List<BackupInfo> _backupInfo;
    private bool _isLoading;
    private DelegateCommand<Action<ErrorModel>> _addNetworkDriveCommand;
    private DelegateCommand _setBackupLocationCommand;
    private DelegateCommand _backupNowCommand;
    private bool _backupInProgress;
    private string _backupLocation;
    private int _days;
    private int _hour;
    private int _minute;
    private bool _includeProcedureData;
    private bool _includeIntegratonPartnerData;
    private DateTime _nextBackupDate;
    private bool _showGlobalSpinner;
    /// <summary>
    /// Holds the credentials, drive type and location type of a network target; GetModel sends
    /// these only when DriveType is Network.
    /// </summary>
    private ExportNetworkDrivePathUpdate _exportNetworkDriveInfo = new();
    private ObservableCollection<BackupInfoVm> _backupFilesList = new();


    public BackupConfigVm(IBackupService backupService, IFileService fileService)
    {
        _backupService = backupService;
        _fileService = fileService;

        DisplayName = "Backup";
        IconKey = ConfigIconKeys.Backup;
        SectionCategory = SectionCategory.Maintenance;
        Order = 2;
        // The add-network-drive command is handed to the dialog view model, so confirming in the
        // dialog runs AddNetworkDrive here. The cancel lambda reads _dialogVm only when it runs,
        // by which point the field below has been assigned.
        _backupDialogVm = new BackupDialogVm(backupService, AddNetworkDriveCommand, false)
        {
            CancelCommand = new DelegateCommand(() => HideDialog(_dialogVm))
        };

        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 600,
            Height = 600,
            ShowHeader = true,
            Header = _localeService.GetLocaleString("backup__update_backup_location"),
            Content = _backupDialogVm,
            CancelCommand = _backupDialogVm.CancelCommand,
            ShowActionButtons = false
        };
    }

    public override async Task Handle(object metaInfo)
    {
        // Data is reloaded only when this section is the selected one; the navigation audit entry
        // is written either way.
        if (IsSelected) Load(false);

        await _auditLogger.Log("ConfigBackup", "Navigation", "Click", "Clicked to: Backup");
    }

    /// <summary>
    /// Any exception is caught and only clears the loading flag and spinner, so a failed load
    /// leaves the previous values and no new baselines registered.
    /// </summary>
    private async void Load(bool suppressSpinner)
    {
        try
        {
            // Old baselines are dropped before the properties are overwritten, so values assigned
            // during loading are not flagged as user changes.
            ClearRegistries();

            ResetChangeStatus();

            ShowGlobalSpinner = !suppressSpinner;

            _isLoading = true;
            // Both service calls start before either is awaited, so they run concurrently.
            var backupModelTask = _backupService.GetBackupModels();
            var backupInfoTask = _backupService.GetBackupInfo();
            await Task.WhenAll(backupModelTask, backupInfoTask);
            _backupSettings = backupModelTask.Result;
            _backupInfo = backupInfoTask.Result;

            LoadBackupInfo(_backupInfo);

            if (_backupSettings != null)
            {
                BackupLocation = _backupSettings.CustomerBackupPath;
                IncludeProcedureData = _backupSettings.BackupProcedureFiles;
                IncludeIntegratonPartnerData = _backupSettings.BackupPartnerFiles;
                _exportNetworkDriveInfo.Credentials = _backupSettings.Credentials;
                _exportNetworkDriveInfo.DriveType = _backupSettings.DriveType;
                _exportNetworkDriveInfo.LocationType = _backupSettings.LocationType;
                // A missing next backup time shows as DateTime's default value.
                NextBackupDate = _backupSettings.NextScheduledBackup ?? default;

                if (_backupSettings.ScheduleInterval != null)
                {
                    // Days comes from the stored interval, and Hour and Minute come from the
                    // stored start time's time of day.
                    Days = _backupSettings.ScheduleInterval.Interval.GetDuration();
                    Hour = _backupSettings.ScheduleInterval.StartTime.Hour;
                    Minute = _backupSettings.ScheduleInterval.StartTime.Minute;
                }

                _backupDialogVm.Load(GetDefaultBackupPath(), _backupSettings.DriveType, suppressSpinner);
            }

            _isLoading = false;
            ShowGlobalSpinner = false;

            // Registered only after every property is set, so each snapshot holds the freshly
            // loaded value.
            RegisterProp();
        }
        catch (Exception)
        {
            _isLoading = false;
            ShowGlobalSpinner = false;
        }
    }

    private string GetDefaultBackupPath()
    {
        // With unsaved edits the current location is kept. Otherwise the default path wins only
        // when it differs from and contains the customer path, for example default
        // "D:\Backups\Site" against customer "D:\Backups". A null customer path counts as empty,
        // which any string contains.
        if (IsDirty) return BackupLocation;
        return _backupSettings.DefaultBackupPath != _backupSettings.CustomerBackupPath
            && _backupSettings.DefaultBackupPath.Contains(_backupSettings.CustomerBackupPath ?? string.Empty)
            ? _backupSettings.DefaultBackupPath
            : _backupSettings.CustomerBackupPath;
    }

    /// <summary>
    /// Each local captures the value at registration time, and its lambda reports the property as
    /// changed whenever the current value differs from that snapshot.
    /// </summary>
    private void RegisterProp()
    {
        var backupLocation = BackupLocation;
        RegisterProp(nameof(BackupLocation), () => backupLocation != BackupLocation);

        var days = Days;
        RegisterProp(nameof(Days), () => days != Days);

        var hour = Hour;
        RegisterProp(nameof(Hour), () => hour != Hour);

        var minute = Minute;
        RegisterProp(nameof(Minute), () => minute != Minute);

        var incProcedureData = IncludeProcedureData;
        RegisterProp(nameof(IncludeProcedureData), () => incProcedureData != IncludeProcedureData);

        var incIntPartnerData = IncludeIntegratonPartnerData;
        RegisterProp(nameof(IncludeIntegratonPartnerData), () => incIntPartnerData != IncludeIntegratonPartnerData);
    }

    /// <summary>
    /// A null or empty list leaves BackupFilesList empty; otherwise entries are shown newest first
    /// by Time.
    /// </summary>
    public void LoadBackupInfo(List<BackupInfo> backupInfo)
    {
        var infoList = backupInfo?.Select(x =>
        {
            var info = new BackupInfoVm();
            info.LoadModel(_backupService, _fileService, x);
            return info;
        });

        BackupFilesList.Clear();

        if (infoList != null && infoList.Any()) BackupFilesList.AddRange(infoList.OrderByDescending(l => l.Time));
    }

    public override async Task Save(bool suppressSpinner)
    {
        var model = GetModel();
        ShowGlobalSpinner = !suppressSpinner;
        var success = await _backupService.SaveBackupModels(model);

        ShowGlobalSpinner = false;

        // Reloads only while this section stays on screen; during a tab switch the reload is
        // skipped.
        if (success && IsSelected && !IsSwitchingTab) Load(suppressSpinner);

        if (success) await AuditOnSave();
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigBackup", "Modification", "Update", $"BackupConfig modified");
    }

    public override void Reset(bool suppressSpinner)
    {
        // Discards edits by reloading from the service, under the same tab conditions as Save.
        if (IsSelected && !IsSwitchingTab) Load(suppressSpinner);
    }

    private SaveBackupModel GetModel()
    {
        var dirVm = _backupDialogVm.GetModel();
        // StartTime is moved back by Days and then set to the chosen Hour and Minute, keeping the
        // current seconds. For example, with now at 14:37:20, Days 2, Hour 3 and Minute 15,
        // StartTime is two days earlier at 03:15:20.
        var now = DateTime.Now;
        var model = new SaveBackupModel
        {
            BackupPartnerFiles = IncludeIntegratonPartnerData,
            BackupProcedureFiles = IncludeProcedureData,
            ScheduleInterval = new SaveScheduleInterval
            {
                Interval = TimeSpan.FromDays(Days).ToXmlString(),
                StartTime = now.AddDays(-Days).AddHours(-now.Hour + Hour).AddMinutes(-now.Minute + Minute)
            },
            CustomerBackupPath = BackupLocation,
            Credentials = null,
            DriveType = _backupDialogVm.GetDriveType(),
            LocationType = _backupDialogVm.GetLocationType()
        };

        // Credentials are sent only for a network target, together with that target's drive and
        // location types. Any other target takes both types from the dialog's model and leaves
        // Credentials null.
        if (_exportNetworkDriveInfo.DriveType == DriveType.Network)
        {
            model.Credentials = _exportNetworkDriveInfo.Credentials;
            model.DriveType = _exportNetworkDriveInfo.DriveType;
            model.LocationType = _exportNetworkDriveInfo.LocationType;
        }
        else
        {
            model.DriveType = dirVm.DriveType;
            model.LocationType = dirVm.LocationType;
        }
        return model;
    }

    #region Add Network Drive

    private DelegateCommand<Action<ErrorModel>> AddNetworkDriveCommand => _addNetworkDriveCommand ??= new DelegateCommand<Action<ErrorModel>>(AddNetworkDrive);

    /// <summary>
    /// For a network target the location is the selected drive's name when a drive is chosen,
    /// otherwise the NAS folder path. For a local target, stored network info is cleared so
    /// GetModel will not send old credentials.
    /// </summary>
    private void AddNetworkDrive(Action<ErrorModel> callback)
    {
        if (_backupDialogVm.IsNetworkDriveSelected)
        {
            BackupLocation = _backupDialogVm.IsDriveSelected ? _backupDialogVm.SelectedDrive.Name : _backupDialogVm.NasFolderPath;
            _exportNetworkDriveInfo = _backupDialogVm.GetModelForNetworkPath();
        }
        else
        {
            BackupLocation = _backupDialogVm.DisplaySelectedFolder ?? _backupDialogVm.SelectedDrive.Name;
            _exportNetworkDriveInfo = new();
        }

        // The callback always receives null, meaning no error, and then the dialog closes.
        callback.Invoke(null);
        HideDialog(_dialogVm);
    }

    #endregion

    #region Set Backup Location

    public DelegateCommand SetBackupLocationCommand => _setBackupLocationCommand ??= new DelegateCommand(ExecuteSetBackupLocationCommand);

    private void ExecuteSetBackupLocationCommand()
    {
        // Ignored while a load is running or before any settings have loaded, since the dialog
        // needs the loaded drive type.
        if (_isLoading || _backupSettings == null) return;
        _backupDialogVm.Load(GetDefaultBackupPath(), _backupSettings.DriveType, false);
        ShowDialog(_dialogVm);
    }

    #endregion

    #region Backup Now

    /// <summary>
    /// The command is disabled while a backup runs, and ObservesProperty re-checks that whenever
    /// BackupInProgress changes.
    /// </summary>
    public DelegateCommand BackupNowCommand => _backupNowCommand ??= new DelegateCommand(BackupNow, () => !BackupInProgress).ObservesProperty(() => BackupInProgress);

    private async void BackupNow()
    {
        try
        {
            BackupInProgress = true;
            await _backupService.RunBackupNow();
            // After the service call returns, the view waits a fixed ten seconds before clearing
            // the flag and refreshing the file list.
            await Task.Delay(10000);

            BackupInProgress = false;
            if (IsSelected) Load(false);
        }
        catch (Exception)
        {
            BackupInProgress = false;
        }
    }

    #endregion

    public bool BackupInProgress
    {
        get => _backupInProgress;
        set => SetProperty(ref _backupInProgress, value);
    }

    public string BackupLocation
    {
        get => _backupLocation;
        set => SetProperty(ref _backupLocation, value);
    }

    /// <summary>
    /// Sent as the schedule interval through TimeSpan.FromDays and also used to move StartTime back
    /// in GetModel.
    /// </summary>
    public int Days
    {
        get => _days;
        set => SetProperty(ref _days, value);
    }

    public int Hour
    {
        get => _hour;
        set => SetProperty(ref _hour, value);
    }

    public int Minute
    {
        get => _minute;
        set => SetProperty(ref _minute, value);
    }

    public bool IncludeProcedureData
    {
        get => _includeProcedureData;
        set => SetProperty(ref _includeProcedureData, value);
    }

    public bool IncludeIntegratonPartnerData
    {
        get => _includeIntegratonPartnerData;
        set => SetProperty(ref _includeIntegratonPartnerData, value);
    }

    public DateTime NextBackupDate
    {
        get => _nextBackupDate;
        set => SetProperty(ref _nextBackupDate, value);
    }

    public bool ShowGlobalSpinner
    {
        get => _showGlobalSpinner;
        set => SetProperty(ref _showGlobalSpinner, value);
    }

    /// <summary>
    /// Refilled in place by LoadBackupInfo, so bound views see Clear and Add notifications rather
    /// than a new collection.
    /// </summary>
    public ObservableCollection<BackupInfoVm> BackupFilesList
    {
        get => _backupFilesList;
        set => SetProperty(ref _backupFilesList, value);
    }
}
