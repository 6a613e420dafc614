/*
 * Client-side settings. LocalSettings holds per-machine choices for streaming, login, time
 * display, snapshots, alarms, notifications, monitors and keypad. AppSettings holds
 * application-wide configuration with a shared default instance and a list of server version
 * records. Property initializers set the values a fresh object starts with.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.App.UserSettings.Enums;

namespace Dravavik.Common.Models.App
{
    public class LocalSettings
    {
        public StreamingProtocol LiveStreaming { get; set; }
        public StreamingProtocol PlaybackStreaming { get; set; }

        // Login
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AutoLogin { get; set; }
        public bool ReturnToLastDisplay { get; set; }
        public bool LoginUIReturnToLastDisplay { get; set; }
        public bool PasswordChanged { get; set; }
        public List<CachedServer> CachedServers { get; set; }
        /// <summary>
        /// New settings start with the locale code "en".
        /// </summary>
        public string SelectedLocale { get; set; } = "en";

        // Date and time: exactly one of these is set
        public bool IsLocal { get; set; }
        /// <summary>
        /// This defaults to true while IsLocal and IsSpecifyTimeZone default to false, so a new
        /// object starts in server time mode and meets the one-of-three rule.
        /// </summary>
        public bool IsServer { get; set; } = true;
        public bool IsSpecifyTimeZone { get; set; }

        // Snapshots
        public string SaveSnapshotTo { get; set; }
        public string SnapshotPrefix { get; set; }
        public SnapshotFileFormat SnapshotFileFormat { get; set; }
        public SnapshotNumbering SnapshotNumbering { get; set; }

        // Alarms
        public bool IsShowAndSoundAlarmIndications { get; set; }
        public bool IsAlarmIndicationAutoDismiss { get; set; }
        public bool IsPlaySoundWithNewEvent { get; set; }
        public bool EnableSwitchToPreviousView { get; set; }
        public int Timer { get; set; }

        // Dashboard notifications
        public bool AllNotifications { get; set; }
        public bool PasswordAlert { get; set; }
        public bool FailedLogin { get; set; }
        public bool AccessListViolation { get; set; }

        // Monitors and display
        public bool IsShowNumericIDsOnMonitors { get; set; }
        public bool IsFollowAdminMonitorLayout { get; set; }
        public bool ShowClientMonitoringIcon { get; set; }
        public bool ShowVideoInfoIcon { get; set; }

        // Keypad / PLC
        public bool IsEnable { get; set; }
        public bool IsSendToAllClient { get; set; }
        public string PLCUserName { get; set; }
        public string PLCPassword { get; set; }
        public bool IsPLCDataChanged { get; set; }
    }

    public class Versioning
    {
        /// <summary>
        /// Initialized so that ServerFeatures is non-null on a new object.
        /// </summary>
        public ServerFeatures ServerFeatures { get; set; } = new ServerFeatures();
        public Version ServerVersion { get; set; }
    }

    public class AppSettings
    {
        /// <summary>
        /// Backing field for Default, created on first access and reused after that.
        /// </summary>
        private static AppSettings _default;
        public double[] FastSpeeds { get; set; }
        public double[] SlowSpeeds { get; set; }
        public string Server { get; set; }
        public string ConfigVersion { get; set; } = string.Empty;

        /// <summary>
        /// Mapped to the JSON key Versioning and starts as an empty list.
        /// </summary>
        [JsonProperty("Versioning")] public List<Versioning> VersioningList { get; set; } = new List<Versioning>();

        public static AppSettings Default => _default ?? (_default = new AppSettings());
        /// <summary>
        /// Defaults to one channel.
        /// </summary>
        public int WebSocketChannels { get; set; } = 1;

        public bool CleanCtfmon { get; set; }
    }
}
