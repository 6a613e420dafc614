/*
 * Keeps the upgrade page in step with four streams: the server's version, the offered upgrade
 * files, the NVR list and the server's upgrade notifications, each subscription held in
 * _disposables until Dispose. Updates to bound lists run on the dispatcher, and a refreshed file
 * list keeps the chosen file by its name. The two upgrade commands read SelectedUpgradeFile and
 * stay disabled while it is null. Each command catches its own exceptions; results go into Status,
 * and a started upgrade also goes into the audit log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Maintenance.SoftwareUpdate
{
    /// <summary>
    /// Uploads an upgrade file to the application server and starts the upgrade it offers, of the
    /// application server (optionally pushed to the NVRs) or of the NVRs picked in the list. The files
    /// on offer come from IAppVersionHandler and are fetched again when the server reports an upload
    /// or upgrade.
    /// </summary>
    internal class SoftwareUpdateConfigVm : ConfigSectionBaseVm
    {
        private readonly IUpgradeService _upgradeService;
        private readonly IAppVersionHandler _appVersionHandler;
        private readonly CompositeDisposable _disposables = new();
        private string _currentVersion;
        /// <summary>
        /// Starts empty so the page binds to a list before the first stream value arrives.
        /// </summary>
        private List<UpgradeFilesInfo> _upgradeFiles = [];
        private UpgradeFilesInfo _selectedUpgradeFile;
        /// <summary>
        /// Read only by Upgrade; UpgradeNvrs does not send it.
        /// </summary>
        private bool _pushUpgradeToNvrs;
        private string _status;
        private DelegateCommand _uploadCommand;
        private DelegateCommand _upgradeCommand;
        private DelegateCommand _upgradeNvrsCommand;

        public SoftwareUpdateConfigVm(IUpgradeService upgradeService, IAppVersionHandler appVersionHandler,
            IResourceService resourceService, IConfigNotificationService configNotificationService)
        {
            _upgradeService = upgradeService;
            _appVersionHandler = appVersionHandler;

            DisplayName = "Software Update";
            IconKey = ConfigIconKeys.SoftwareUpdate;
            SectionCategory = SectionCategory.Maintenance;
            Order = 1;

            // A missing server info or version leaves CurrentVersion null.
            _disposables.Add(appVersionHandler.AppServerInfoStream.Subscribe(v => CurrentVersion = v?.SystemVersion?.ToString()));
            _disposables.Add(appVersionHandler.UpgradeFilesInfoStream.Subscribe(v => this.RunOnDispatcher(() =>
            {
                UpgradeFiles = v ?? [];
                // The selection is matched by FileName, not by reference: with "b" chosen, a new
                // list [a, b] keeps b, a list [a, c] falls back to a, and an empty or null list
                // gives null, which disables both upgrade commands.
                SelectedUpgradeFile = UpgradeFiles.FirstOrDefault(f => f.FileName == SelectedUpgradeFile?.FileName) ?? UpgradeFiles.FirstOrDefault();
            })));
            // NVR rows are rebuilt on the dispatcher because Nvrs is bound to the page.
            _disposables.Add(resourceService.NvrStream.Subscribe(v => this.RunOnDispatcher(() => LoadNvrs(v))));
            // An upgrade that completes or becomes available asks IAppVersionHandler for the file
            // info again.
            _disposables.Add(configNotificationService.UpgradeCompeleteInfo.Merge(configNotificationService.UpgradeAvailableInfo)
                .Subscribe(_ => _appVersionHandler.GetUpgradeFileInfo()));
        }

        public string CurrentVersion
        {
            get => _currentVersion;
            set => SetProperty(ref _currentVersion, value);
        }

        public List<UpgradeFilesInfo> UpgradeFiles
        {
            get => _upgradeFiles;
            set => SetProperty(ref _upgradeFiles, value);
        }

        public UpgradeFilesInfo SelectedUpgradeFile
        {
            get => _selectedUpgradeFile;
            set => SetProperty(ref _selectedUpgradeFile, value);
        }

        /// <summary>
        /// The same collection instance for the page's life; LoadNvrs replaces its contents.
        /// </summary>
        public ObservableCollection<NvrUpgradeInfo> Nvrs { get; } = [];

        public bool PushUpgradeToNvrs
        {
            get => _pushUpgradeToNvrs;
            set => SetProperty(ref _pushUpgradeToNvrs, value);
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Always enabled; cancelling the file dialog does nothing.
        /// </summary>
        public DelegateCommand UploadCommand => _uploadCommand ??= new DelegateCommand(Upload);

        /// <summary>
        /// ObservesProperty re-checks CanExecute each time SelectedUpgradeFile raises a change.
        /// </summary>
        public DelegateCommand UpgradeCommand => _upgradeCommand ??=
            new DelegateCommand(Upgrade, () => SelectedUpgradeFile != null).ObservesProperty(() => SelectedUpgradeFile);

        public DelegateCommand UpgradeNvrsCommand => _upgradeNvrsCommand ??=
            new DelegateCommand(UpgradeNvrs, () => SelectedUpgradeFile != null).ObservesProperty(() => SelectedUpgradeFile);

        public override async Task Handle(object metaInfo)
        {
            // Only the page in view clears Status and refetches; the navigation audit entry is
            // written either way.
            if (IsSelected)
            {
                Status = string.Empty;
                await _appVersionHandler.GetUpgradeFileInfo();
            }

            await _auditLogger.Log(nameof(UiComponent.ConfigSoftwareUpdate), nameof(AuditType.Navigation),
                nameof(AuditOpType.Click), $"{UiStrings.ClickedTo}: {DisplayName}");
        }

        public override void Dispose()
        {
            _disposables.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Keeps the rows of NVRs still listed, with their selection and upgrade state.
        /// </summary>
        private void LoadNvrs(List<Nvr> nvrs)
        {
            var rows = (nvrs ?? []).Select(v =>
            {
                // Reusing the row found by Id keeps its check box and upgrade status across stream
                // updates; a new row shows the NVR's version as its status.
                var row = Nvrs.FirstOrDefault(n => n.Id == v.Id) ?? new NvrUpgradeInfo { Id = v.Id, StatusInfo = v.Version };
                // Name and IP address are refreshed on every update, reused rows included.
                row.Name = v.Name;
                row.IpAddress = v.EndPoint?.Host;
                return row;
            }).OrderBy(v => v.Name).ToList();
            // Clearing before adding drops the rows of NVRs no longer in the stream; the rows come
            // back ordered by name.
            Nvrs.Clear();
            Nvrs.AddRange(rows);
        }

        private async void Upload()
        {
            try
            {
                using var openFileDialog = new OpenFileDialog
                {
                    InitialDirectory = FileService.GetDownloadsFolderPath(),
                    CheckFileExists = true,
                    Multiselect = false
                };
                // Cancelling returns before the spinner is shown.
                if (openFileDialog.ShowDialog() != DialogResult.OK) return;

                ShowGlobalSpinner = true;
                var response = await _upgradeService.UploadUpgradeFile(openFileDialog.FileName);
                // An error code in the response is shown through its locale string; otherwise
                // Status reports the upload as complete.
                Status = response?.Error != null ? _localeService.GetLocaleString(response.Error.Code.ToString()) : UiStrings.UploadComplete;
                // Refetches the file info so the list can include the uploaded file.
                await _appVersionHandler.GetUpgradeFileInfo();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after an exception too, so the spinner does not stay up.
                ShowGlobalSpinner = false;
            }
        }

        private async void Upgrade()
        {
            try
            {
                // CanExecute keeps SelectedUpgradeFile non-null when the command runs; an
                // exception here skips AuditUpgrade and leaves Status as it was.
                var started = await _upgradeService.UpgradeVersion(new UpgradeversionModel
                {
                    SetupFileName = SelectedUpgradeFile.FileName,
                    PushUpgradeToNvrs = PushUpgradeToNvrs
                });
                await AuditUpgrade(started, SelectedUpgradeFile.FileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Upgrades the NVRs checked in the list; with none checked nothing is sent.
        /// </summary>
        private async void UpgradeNvrs()
        {
            try
            {
                // Snapshots the checked rows, so the result below goes to exactly the rows that
                // were sent.
                var selected = Nvrs.Where(v => v.IsSelected).ToList();
                if (selected.Count == 0) return;

                var started = await _upgradeService.UpgradeNvrVersion(new UpgradeNvrModel
                {
                    SetupFileName = SelectedUpgradeFile.FileName,
                    NvrIds = selected.Select(v => v.Id).ToArray()
                });
                // Each checked row records the single result of the request, and keeps it because
                // LoadNvrs reuses rows.
                selected.ForEach(v =>
                {
                    v.NvrUpgradeStatus = started;
                    v.StatusInfo = started ? UiStrings.UpgradeStarted : UiStrings.UpgradeFailed;
                });
                await AuditUpgrade(started, SelectedUpgradeFile.FileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Status is set for both outcomes, but only a started upgrade is audited.
        /// </summary>
        private async Task AuditUpgrade(bool started, string fileName)
        {
            Status = started ? UiStrings.UpgradeStarted : UiStrings.UpgradeFailed;
            if (started)
                await _auditLogger.Log(nameof(UiComponent.ConfigSoftwareUpdate), nameof(AuditType.Modification),
                    nameof(AuditOpType.Update), $"{UiStrings.UpgradeStarted}: {fileName}");
        }
    }
}
