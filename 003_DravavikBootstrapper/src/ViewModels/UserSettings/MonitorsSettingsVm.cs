/*
 * Backs the monitor settings page with two persisted flags: showing numeric IDs on monitors and
 * following the admin monitor layout. A third flag, read from the authorization service, controls
 * whether the follow-layout option is allowed. Init copies the flags from the local settings and
 * takes a JSON snapshot, which IsDirty and Reset work against. Save writes the flags back into the
 * settings model. A lazily built command forwards to the injected service to sync monitor IDs.
 */
using Newtonsoft.Json;

using System;
using System.Windows.Input;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;

using Prism.Commands;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class MonitorsSettingsVm : SettingsVmBase
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used on its own.
        /// </summary>
        IVmdcService _monitorViewService;

        private bool _allowIsFollowAdminMonitorLayout;

        /// <summary>
        /// Excluded from JSON, so the snapshot, IsDirty and Reset ignore it; only ValidateAuthZ
        /// sets it.
        /// </summary>
        [JsonIgnore]
        public bool AllowIsFollowAdminMonitorLayout
        {
            get { return _allowIsFollowAdminMonitorLayout; }
            set { SetProperty(ref _allowIsFollowAdminMonitorLayout, value); }
        }

        bool isShowNumericIDsOnMonitors;

        [JsonProperty]
        public bool IsShowNumericIDsOnMonitors
        {
            get { return isShowNumericIDsOnMonitors; }
            set { SetProperty(ref isShowNumericIDsOnMonitors, value); }
        }

        bool isFollowAdminMonitorLayout;

        [JsonProperty]
        public bool IsFollowAdminMonitorLayout
        {
            get { return isFollowAdminMonitorLayout; }
            set { SetProperty(ref isFollowAdminMonitorLayout, value); }
        }

        public string FollowAdminMonitorLayoutHelp => "If you wish all users on this PC to populate their monitors based on the Admin set up, turn this option on. Otherwise each user will keep his own monitor deployment";

        public string SyncMonitorIdsHelp => "-Sync monitors with server.After setting monitors on the client, sync them with the app server for call up and alarm usage";

        ICommand _syncMonitorIdsCommand;

        [JsonIgnore]
        public ICommand SyncMonitorIdsCommand
        {
            get
            {
                // Built on first read and reused afterwards, so every binding gets the same
                // command instance.
                return _syncMonitorIdsCommand ?? (_syncMonitorIdsCommand = new DelegateCommand(SyncMonitorIds));
            }
        }

        /// <summary>
        /// Passes null to the service's sync call; as an async void handler, the command returns
        /// once the await starts.
        /// </summary>
        private async void SyncMonitorIds()
        {
            await _monitorViewService.SyncMonitorIds(null);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so page setup and the authorization
        /// subscription run before the service is stored.
        /// </summary>
        public MonitorsSettingsVm(IVmdcService monitorViewService) : this()
        {
            _monitorViewService = monitorViewService;
        }

        public MonitorsSettingsVm()
        {
            SubscribeLocaleChange();

            Order = 2;
            Header = "monitors";
            IconKey = IconKeys.MonitorMap;

            Help = "Configure monitor settings on Dravavik local computer." +
                "\n- Show / Hide numeric ID on monitor(for keypad PLC and Alarm Monitor usage)" +
                "\n- Enable / Disable follow admin detach layout. Allows setting a global layout by the admin or an individual one per user" +
                "\n- Sync monitors with server.After setting monitors on the client, sync them with the app server for call up and alarm usage";

            // Every value from the authorization stream recomputes
            // AllowIsFollowAdminMonitorLayout.
            GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        void ValidateAuthZ(bool state)
        {
            // The pushed state argument is not used; the value always comes from the service's
            // LicAllowAlarmMonitorVmdc.
            AllowIsFollowAdminMonitorLayout = _authZService.LicAllowAlarmMonitorVmdc;
        }

        public override void Init(UserSettingsModel userSettings)
        {
            // With no local settings, the flags keep their current values, but the snapshot is
            // still taken so IsDirty starts false.
            if(userSettings?.LocalSettings != null)
            {
                IsShowNumericIDsOnMonitors = userSettings.LocalSettings.IsShowNumericIDsOnMonitors;
                IsFollowAdminMonitorLayout = userSettings.LocalSettings.IsFollowAdminMonitorLayout;
            }
            
            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            // There is no opt-in attribute here, so every public property not marked JsonIgnore is
            // written; only the two flags matter to Equals and Reset.
            Cloned = JsonConvert.DeserializeObject<MonitorsSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            // Save does nothing, rather than throwing, when the service or any link of the
            // settings chain is missing.
            if(userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }

            userSettingsService.UserSettings.LocalSettings.IsShowNumericIDsOnMonitors = IsShowNumericIDsOnMonitors;
            userSettingsService.UserSettings.LocalSettings.IsFollowAdminMonitorLayout = IsFollowAdminMonitorLayout;
        }

        public override void Reset()
        {
            MonitorsSettingsVm other = Cloned as MonitorsSettingsVm;

            // Restores both flags from the last snapshot, which raises change notifications for
            // them.
            IsShowNumericIDsOnMonitors = other.IsShowNumericIDsOnMonitors;
            IsFollowAdminMonitorLayout = other.IsFollowAdminMonitorLayout;
        }

        public override bool IsDirty => !Equals(Cloned as MonitorsSettingsVm);

        /// <summary>
        /// A missing snapshot counts as equal, so IsDirty stays false until one exists.
        /// </summary>
        public bool Equals(MonitorsSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }

            return IsShowNumericIDsOnMonitors == other.IsShowNumericIDsOnMonitors &&
                IsFollowAdminMonitorLayout == other.IsFollowAdminMonitorLayout;
        }
    }
}
