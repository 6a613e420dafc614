/*
 * Chooses which time zone the local client shows: the server's, the local machine's, or a custom
 * zone picked from a list. Init reads the three mode flags from LocalSettings and then lets the
 * remote settings bag override them. It also builds the local and server labels and takes a
 * JSON-cloned snapshot. The selection command switches modes, and the SelectedTimeZone setter
 * tracks whether the custom zone differs from the snapshot. Save writes the flags locally and a
 * mode word or zone value to the remote bag; IsDirty and Reset work against the snapshot.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class DateTimeSettingsVm : SettingsVmBase
    {
        /// <summary>
        /// Server mode is the starting state until Init or the command changes it.
        /// </summary>
        private bool isServer = true;
        /// <summary>
        /// True only while custom mode is on and the selected zone differs from the snapshot's.
        /// Init clears it at the end.
        /// </summary>
        private bool selectedTimeZoneChanged;
        private DelegateCommand<TimeZoneType?> _timeZoneSelectionCommand;
        private bool isLocal;
        private bool isSpecifyTimeZone;
        private List<TimeZoneDetails> timeZoneDetailsList;
        private TimeZoneDetails selectedTimeZone;

        public DateTimeSettingsVm()
        {
            SubscribeLocaleChange();

            Order = 5;
            Header = "date_and_time";
            IconKey = IconKeys.Clock;
            Help = "Configure the time zone used by the local client computer";
        }

        public string LocalTimeLabel { get; set; }
        public string ServerTimeLabel { get; set; }

        public DelegateCommand<TimeZoneType?> TimeZoneSelectionCommand => _timeZoneSelectionCommand ?? (_timeZoneSelectionCommand = new DelegateCommand<TimeZoneType?>(ExecuteChangeTimeZoneCommand));

        /// <summary>
        /// A null selection is ignored. All three mode flags are set from the one selection, so at
        /// most one of them is true.
        /// </summary>
        private void ExecuteChangeTimeZoneCommand(TimeZoneType? selection)
        {
            if (!selection.HasValue)
            {
                return;
            }

            IsLocal = selection == TimeZoneType.Local;
            IsServer = selection == TimeZoneType.Server;
            isSpecifyTimeZone = selection == TimeZoneType.Custom;
            // The field is written directly, so only this notification tells bindings that custom
            // mode changed.
            RaisePropertyChanged(nameof(IsSpecifyTimeZone));
            var cloned = Cloned as DateTimeSettingsVm;
            if (cloned != null)
            {
                // Restores the snapshot's zone. This discards an unsaved custom pick and lets the
                // setter recompute selectedTimeZoneChanged.
                SelectedTimeZone = cloned.SelectedTimeZone;
            }
        }

        [JsonProperty]
        public bool IsLocal
        {
            get => isLocal;
            set => SetProperty(ref isLocal, value);
        }

        [JsonProperty]
        public bool IsServer
        {
            get => isServer;
            set => SetProperty(ref isServer, value);
        }

        [JsonProperty]
        public bool IsSpecifyTimeZone
        {
            get => isSpecifyTimeZone;
            set => SetProperty(ref isSpecifyTimeZone, value);
        }

        /// <summary>
        /// Kept out of the JSON snapshot, so the clone carries no zone list.
        /// </summary>
        [JsonIgnore]
        public List<TimeZoneDetails> TimeZoneDetailsList
        {
            get => timeZoneDetailsList;
            set => SetProperty(ref timeZoneDetailsList, value);
        }

        public TimeZoneDetails SelectedTimeZone
        {
            get => selectedTimeZone;

            set
            {
                SetProperty(ref selectedTimeZone, value);

                var cloned = Cloned as DateTimeSettingsVm;
                // Before the first snapshot, or when the zone is set to null, the changed flag
                // keeps its earlier value.
                if (cloned != null && SelectedTimeZone != null)
                {
                    selectedTimeZoneChanged = IsSpecifyTimeZone && !SelectedTimeZone.Equals(cloned.SelectedTimeZone);
                }
            }
        }

        public override void Init(UserSettingsModel userSettings)
        {
            // Without settings, nothing is loaded, labelled or snapshotted.
            if (userSettings == null)
            {
                return;
            }

            if (userSettings.LocalSettings != null)
            {
                IsLocal = userSettings.LocalSettings.IsLocal;
                IsServer = userSettings.LocalSettings.IsServer;
                IsSpecifyTimeZone = userSettings.LocalSettings.IsSpecifyTimeZone;
            }

            // Keeps the first space-separated word of the local display name; for example
            // "(UTC+01:00) Amsterdam, Berlin" gives "(UTC+01:00)".
            LocalTimeLabel = $"{_localeService.GetLocaleString("userDefineSelectedTimezoneLocalLabel")} {TimeZoneInfo.Local.DisplayName.Split(' ').First()}";
            RaisePropertyChanged(nameof(LocalTimeLabel));
            if (userSettings?.TimeZonesDetails?.Any() ?? false)
            {
                if (!string.IsNullOrWhiteSpace(userSettings?.ServerTimeInfo?.TimeZone))
                {
                    // The server's zone value must appear in TimeZonesDetails by exact match. Its
                    // Name is then cut to the first word, like the local label.
                    var serverTimeZone = userSettings.TimeZonesDetails.FirstOrDefault(r => string.Equals(r.Value, userSettings.ServerTimeInfo.TimeZone));
                    ServerTimeLabel = $"{_localeService.GetLocaleString("userDefineSelectedTimezoneServerLabel")} {serverTimeZone.Name.Split(' ').First()}";
                    RaisePropertyChanged(nameof(ServerTimeLabel));
                }

                // Built once and ordered by offset; later Init calls keep the existing list.
                TimeZoneDetailsList ??= userSettings.TimeZonesDetails.OrderBy(x => x.Offset).ToList();

                // The remote bag overrides the local flags and is written back into LocalSettings,
                // which must be non-null here. A null value or "server" in any case means server
                // mode, "local" means local mode, and any other text is taken as a zone Value.
                if (userSettings.RemoteSettings?.Bag != null)
                {
                    if (userSettings.RemoteSettings.Bag.SelectedTimeZone == null || string.Equals(userSettings.RemoteSettings.Bag.SelectedTimeZone, "server", StringComparison.OrdinalIgnoreCase))
                    {
                        userSettings.LocalSettings.IsServer = IsServer = true;
                        userSettings.LocalSettings.IsLocal = IsLocal = false;
                        userSettings.LocalSettings.IsSpecifyTimeZone = IsSpecifyTimeZone = false;
                    }
                    else if (string.Equals(userSettings.RemoteSettings.Bag.SelectedTimeZone, "local", StringComparison.OrdinalIgnoreCase))
                    {
                        userSettings.LocalSettings.IsLocal = IsLocal = true;
                        userSettings.LocalSettings.IsServer = IsServer = false;
                        userSettings.LocalSettings.IsSpecifyTimeZone = IsSpecifyTimeZone = false;
                    }
                    else
                    {
                        userSettings.LocalSettings.IsSpecifyTimeZone = IsSpecifyTimeZone = true;
                        userSettings.LocalSettings.IsLocal = IsLocal = false;
                        userSettings.LocalSettings.IsServer = IsServer = false;
                        // The zone is looked up, case-insensitively, only when it differs from the
                        // current pick. An unmatched value leaves SelectedTimeZone null.
                        if (SelectedTimeZone == null || !string.Equals(selectedTimeZone.Value, userSettings.RemoteSettings.Bag.SelectedTimeZone))
                        {
                            SelectedTimeZone = TimeZoneDetailsList.FirstOrDefault(x => string.Equals(x.Value, userSettings.RemoteSettings.Bag.SelectedTimeZone, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                }
            }

            // Selections made while loading are not user changes, so the flag is cleared before
            // the snapshot is taken.
            selectedTimeZoneChanged = false;
            UpdateClonedObject();
            // Drops cached zone and culture data so that later conversions and formatting read
            // current system information.
            TimeZoneInfo.ClearCachedData();
            CultureInfo.CurrentCulture.ClearCachedData();
        }

        protected override void UpdateClonedObject()
        {
            Cloned = JsonConvert.DeserializeObject<DateTimeSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            // The service, its UserSettings and LocalSettings must be non-null, since these writes
            // come before the null check below.
            userSettingsService.UserSettings.LocalSettings.IsLocal = IsLocal;
            userSettingsService.UserSettings.LocalSettings.IsServer = IsServer;
            userSettingsService.UserSettings.LocalSettings.IsSpecifyTimeZone = IsSpecifyTimeZone;


            if (userSettingsService?.UserSettings?.RemoteSettings?.Bag == null)
            {
                return;
            }

            // Server and local modes write a mode word. A custom zone writes its Value only if it
            // changed since the snapshot.
            if (IsServer)
            {
                userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone = "server";
            }
            else if (IsLocal)
            {
                userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone = "local";
            }
            else if (selectedTimeZoneChanged && SelectedTimeZone != null)
            {
                userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone = SelectedTimeZone.Value;
            }
            else
            {
                // Custom mode with an unchanged or null pick writes the server zone's Value
                // instead, found by exact match in the list built in Init.
                var serverTimeZone = timeZoneDetailsList.FirstOrDefault(r => string.Equals(r.Value, userSettingsService.UserSettings.ServerTimeInfo.TimeZone));
                userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone = serverTimeZone.Value;
            }
        }

        public override void Reset()
        {
            var cloned = Cloned as DateTimeSettingsVm;
            IsLocal = cloned.IsLocal;
            IsServer = cloned.IsServer;
            IsSpecifyTimeZone = cloned.IsSpecifyTimeZone;
            SelectedTimeZone = cloned.SelectedTimeZone;
            // An empty property name signals that all properties changed, so every binding
            // refreshes, labels included.
            RaisePropertyChanged(string.Empty);
        }

        public override bool IsDirty => !Equals(Cloned as DateTimeSettingsVm);

        public bool Equals(DateTimeSettingsVm other)
        {
            if (other == null) return true;

            // When the local and server flags match, custom mode is compared through
            // selectedTimeZoneChanged, not the zone itself. Example: both sides are in custom mode
            // and the user picks another zone, so the flag is true and IsDirty becomes true.
            if (IsLocal == other.IsLocal &&
                IsServer == other.IsServer)
                return IsSpecifyTimeZone ? !selectedTimeZoneChanged : IsSpecifyTimeZone == other.IsSpecifyTimeZone;

            return false;
        }
    }
}
