/*
 * Models for user settings: a password-change request, server-stored settings whose bag travels as
 * a JSON string, time-zone and server-time data, logging and diagnostic options, CSV-mapped
 * credentials, and a UserSettingsModel that groups local and remote settings. Nested models are
 * cloned by a JSON round trip and time zones by a memberwise copy. Equality compares only selected
 * parts.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dravavik.Common.Models.App.UserSettings
{
    public class ChangePasswordModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }

        /// <summary>
        /// Kept only in memory, because JsonIgnore leaves it out of the request JSON.
        /// </summary>
        [JsonIgnore]
        public string VerifyPassword { get; set; }
    }

    public class RemoteSettings : ICloneable, IEquatable<RemoteSettings>
    {
        private SettingsBag _bag;
        [JsonProperty("Bag")] public string BagString { get; set; }
        public string EntityId { get; set; }
        public string EntityType { get; set; }

        /// <summary>
        /// Parsed lazily from BagString on first read and then cached, and a null BagString gives a
        /// null bag. Once the bag is cached, later changes to BagString are not reflected, so
        /// replace the bag through the setter, which rewrites both.
        /// </summary>
        [JsonIgnore]
        public SettingsBag Bag
        {
            get
            {
                if (_bag == null && BagString != null)
                {
                    _bag = JsonConvert.DeserializeObject<SettingsBag>(BagString);
                }

                return _bag;
            }
            set
            {
                _bag = value;
                // Setting null stores the text "null" in BagString, which parses back to a null
                // bag.
                BagString = JsonConvert.SerializeObject(_bag);
            }
        }

        /// <summary>
        /// Clones by a JSON round trip, so only BagString, EntityId and EntityType are copied, and
        /// the copy parses its bag again on first use.
        /// </summary>
        public object Clone()
        {
            return JsonConvert.DeserializeObject<RemoteSettings>(JsonConvert.SerializeObject(this));
        }

        public bool Equals(RemoteSettings other)
        {
            if (other == null)
                return false;
            // Only the bags are compared, through SettingsBag's Equals, and EntityId and
            // EntityType play no part.
            return object.Equals(Bag, other.Bag);
        }
    }

    public class RemoteSettingsSave
    {
        public string Bag { get; set; }
    }

    public class ServerTimeInfoModel
    {
        public DateTime LocalTime { get; set; }
        public string TimeZone { get; set; }
        public DateTime UtcTime { get; set; }
    }

    public class BrowserConsoleLog
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// List of ip address used to identify what user session will have browser advance log
        /// this is not persistance just for session
        /// </summary>
        public string[] IpList { get; set; }

    }

    /// <summary>
    /// clsss used to represents list of diagnostic capture of html server 
    /// </summary>
    public class DiagnosticFileModel
    {
        public string FileName { get; set; }
    }

    public class TimeZoneDetails : ICloneable, IEquatable<TimeZoneDetails>
    {
        public string Name { get; set; }
        public int Offset { get; set; }
        public string Value { get; set; }

        public object Clone()
        {
            // A memberwise copy is complete here, since every field is a string or an int.
            return MemberwiseClone() as TimeZoneDetails;
        }

        public bool Equals(TimeZoneDetails other)
        {
            if (other == null)
                return false;
            // Name and Value ignore case, so "UTC" matches "utc" when the offsets are equal.
            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Offset == other.Offset &&
                   string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class UserCreds
    {
        [CsvHelper.Configuration.Attributes.Name("User Name")]
        public string UserName { get; set; }
        [CsvHelper.Configuration.Attributes.Name("Password")]
        public string Password { get; set; }
        /// <summary>
        /// CsvHelper maps this property to the column headed "IP Address".
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("IP Address")]
        public string ServerName { get; set; }
    }

    public class CachedServer : UserCreds
    {
        [CsvHelper.Configuration.Attributes.Name("App Server Name")]
        public string FriendlyName { get; set; }
    }

    public class UserSettingsModel : ICloneable, IEquatable<UserSettingsModel>
    {
        public const string ServerLabel = "server";
        public const string LocalLabel = "local";
        public LocalSettings LocalSettings { get; set; } = new LocalSettings();
        public RemoteSettings RemoteSettings { get; set; }

        public List<TimeZoneDetails> TimeZonesDetails { get; set; }

        public ServerTimeInfoModel ServerTimeInfo { get; set; }
        public ChangePasswordModel ChangePasswordModel { get; set; }
        public string UserName { get; set; }

        public object Clone()
        {
            // Deep copy through JSON, so the clone gets new nested objects.
            // ChangePasswordModel.VerifyPassword is JsonIgnore, so it comes back null in the copy.
            return JsonConvert.DeserializeObject<UserSettingsModel>(JsonConvert.SerializeObject(this));
        }

        public bool Equals(UserSettingsModel other)
        {
            if (other == null)
                return false;
            var localMatch = Equals(LocalSettings, other.LocalSettings);
            // When this side has no remote settings, the other side's remote settings are ignored.
            // For example, null here against a set RemoteSettings there still returns just the
            // local result.
            if (RemoteSettings == null)
                return localMatch;
            return localMatch && Equals(RemoteSettings, other.RemoteSettings);
        }

        private bool Equals(LocalSettings localSettings, LocalSettings other)
        {
            // Both null counts as equal and one null as unequal. LocalSettings declares no Equals
            // of its own, so two non-null instances match only when they are the same object.
            return localSettings == null && other == null || localSettings != null && localSettings.Equals(other);
        }

        private bool Equals(RemoteSettings remoteSettings, RemoteSettings other)
        {
            return remoteSettings == null && other == null || remoteSettings != null && remoteSettings.Equals(other);
        }
    }
}
