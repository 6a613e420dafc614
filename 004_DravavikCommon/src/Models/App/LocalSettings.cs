using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dravavik.Common.Models.App.UserSettings.Enums;

namespace Dravavik.Common.Models.App
{
    public class LocalSettings
    {
        public StreamingProtocol LiveStreaming { get; set; }
        public StreamingProtocol PlaybackStreaming { get; set; }
        public string SaveSnapshotTo { get; set; }
    }

    public class Versioning
    {
        public ServerFeatures ServerFeatures { get; set; } = new ServerFeatures();
        public Version ServerVersion { get; set; }
    }

    public class AppSettings
    {
        private static AppSettings _default;
        public double[] FastSpeeds { get; set; }
        public double[] SlowSpeeds { get; set; }
        public string Server { get; set; }
        public string ConfigVersion { get; set; } = string.Empty;

        [JsonProperty("Versioning")] public List<Versioning> VersioningList { get; set; } = new List<Versioning>();

        public static AppSettings Default => _default ?? (_default = new AppSettings());
        public int WebSocketChannels { get; set; } = 1;

        public bool CleanCtfmon { get; set; }
    }
}
