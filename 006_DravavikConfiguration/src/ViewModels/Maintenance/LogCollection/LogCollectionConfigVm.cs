using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.Maintenance.LogCollection
{
    /// <summary>
    /// Picks the NVRs, application servers and RAS agents (NetworkDevicesVm, fed by IResourceService and
    /// ILogCollectionService) whose logs are collected: the collect command downloads one diagnostic
    /// package of the checked servers into a folder the user picks. Saving puts the checked servers into
    /// advanced log mode for EnableHours hours, and takes those unchecked since the last save out of it.
    /// </summary>
    internal class LogCollectionConfigVm : ConfigSectionBaseVm
    {
        private readonly IAppVersionHandler _appVersionHandler;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IFileService _fileService;
        private readonly CompositeDisposable _disposables = new();
        private (List<RasAgentInfo> Agents, List<AppServer> AppServers, List<Nvr> Nvrs) _servers = ([], [], []);
        private List<Guid> _advancedLogServers;
        private int _enableHours = 1;
        private string _status;
        private DelegateCommand _collectLogsCommand;

        public LogCollectionConfigVm(ILogCollectionService logCollectionService, IResourceService resourceService,
            IResourceNotificationService resourceNotificationService, IAppVersionHandler appVersionHandler,
            IUserSettingsService userSettingsService, IFileService fileService)
        {
            _appVersionHandler = appVersionHandler;
            _userSettingsService = userSettingsService;
            _fileService = fileService;

            DisplayName = "Log Collection";
            IconKey = ConfigIconKeys.LogCollection;
            SectionCategory = SectionCategory.Maintenance;
            Order = 4;
            TrackErrors = true;

            NetworkDevicesVm = new NetworkDevicesVm(resourceNotificationService, appVersionHandler);

            // The lists shown follow the servers as they come and go, unless the selection is being edited.
            _disposables.Add(logCollectionService.RasAgentInfoStream
                .CombineLatest(logCollectionService.AppServerInfoStream, resourceService.NvrStream, (r, a, n) => (r ?? [], a ?? [], n ?? []))
                .Subscribe(v =>
                {
                    _servers = v;
                    if (IsSelected && !IsDirty) this.RunOnDispatcher(Load);
                }));
        }

        public NetworkDevicesVm NetworkDevicesVm { get; }

        /// <summary>
        /// How long advanced log mode stays on for the servers saved into it.
        /// </summary>
        public int EnableHours
        {
            get => _enableHours;
            set => SetProperty(ref _enableHours, value);
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Needs at least one checked server (NetworkDevicesVm reports none as an error).
        /// </summary>
        public DelegateCommand CollectLogsCommand => _collectLogsCommand ??=
            new DelegateCommand(CollectLogs, () => !HasError).ObservesProperty(() => HasError);

        public override async Task Handle(object metaInfo)
        {
            if (IsSelected) Load();

            await _auditLogger.Log(nameof(UiComponent.ConfigLogCollection), nameof(AuditType.Navigation),
                nameof(AuditOpType.Click), $"{UiStrings.ClickedTo}: {DisplayName}");
        }

        public override void Reset(bool suppressSpinner)
        {
            if (IsSelected && !IsSwitchingTab) Load();
        }

        public override async Task Save(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;
            var selected = NetworkDevicesVm.GetModel();
            var stopped = (_advancedLogServers ?? []).Except(selected).ToList();
            var start = DateTime.UtcNow;
            var saved = true;
            foreach (var id in selected.Concat(stopped))
            {
                var on = selected.Contains(id);
                saved &= await _appVersionHandler.UpdateAdvancedLogging(new AdvanceLoggingPayload
                {
                    Id = id,
                    AdvancedLogCollectionMode = on,
                    AdvancedLogModeStartTime = start,
                    AdvancedLogModeEnableHours = EnableHours
                }, on, NetworkDevicesVm.IsNvr(id));
            }
            ShowGlobalSpinner = false;

            _advancedLogServers = selected;
            if (IsSelected && !IsSwitchingTab) Load();
            if (saved)
                await _auditLogger.Log(nameof(UiComponent.ConfigLogCollection), nameof(AuditType.Modification),
                    nameof(AuditOpType.Update), UiStrings.AdvancedLoggingChanged);
        }

        public override void Unload()
        {
            NetworkDevicesVm.Unload();
            base.Unload();
        }

        public override void Dispose()
        {
            _disposables.Dispose();
            NetworkDevicesVm.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Servers last saved into advanced log mode start checked; before any save the application
        /// servers do and the NVRs do not (NetworkDevicesVm's defaults).
        /// </summary>
        private void Load()
        {
            ClearRegistries();
            ResetChangeStatus();
            NetworkDevicesVm.LoadModel(_servers.Nvrs, _servers.Agents, _servers.AppServers, _advancedLogServers);
            RegisterObject(NetworkDevicesVm);
            SetError(NetworkDevicesVm.HasError);
            var hours = EnableHours;
            RegisterProp(nameof(EnableHours), () => EnableHours != hours);
        }

        private async void CollectLogs()
        {
            try
            {
                ShowGlobalSpinner = true;
                var file = await _userSettingsService.GetDiagnosticLogFileName(NetworkDevicesVm.GetModel());
                var content = file?.FileName == null ? null : await _userSettingsService.DownloadDiagnosticLogFile(file.FileName);
                ShowGlobalSpinner = false;
                if (content == null)
                {
                    Status = UiStrings.LogCollectionFailed;
                    return;
                }

                // The user picks the folder; cancelling the dialog keeps nothing.
                var folder = _fileService.GetFolderPath();
                if (folder == null) return;
                File.WriteAllBytes(_fileService.GetUniqueFilePath(folder, file.FileName), content);
                Status = UiStrings.LogsCollected;
                await _auditLogger.Log(nameof(UiComponent.ConfigLogCollection), nameof(AuditType.Modification),
                    nameof(AuditOpType.Add), UiStrings.LogsCollected);
            }
            catch (Exception)
            {
                Status = UiStrings.LogCollectionFailed;
            }
            finally
            {
                ShowGlobalSpinner = false;
            }
        }
    }
}
