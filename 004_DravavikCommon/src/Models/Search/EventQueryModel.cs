/*
 * Models the parts of an event query: which events and resources to search, plus
 * AdditionalSearchCriteria holding a time bound, extra data, bookmark filters and an optional
 * AdvancedFilter. An AdvancedFilter holds an IsAnd flag and its conditions. Each condition names a
 * field, an Operator written to JSON by its enum name, and a value, while its three display texts
 * stay out of JSON. EventResources gathers fixed resource-category labels as constants.
 */
using System;
using Newtonsoft.Json;

namespace Dravavik.Common.Models.Search
{
    public class AlarmModel
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class EventQueryModel
    {
        public string EventId { get; set; }
        public string EventName { get; set; } // V.IMP
        /// <summary>
        /// Unlike the int EventCode in EventModel, EventCode is a string here.
        /// </summary>
        public string EventCode { get; set; }
        public string[] ResourceIds { get; set; }
        
        /// <summary>
        /// No JsonProperty attribute renames this member, so it is serialized under the property's
        /// own spelling.
        /// </summary>
        public AdditionalSearchCriteria AdditionalSerachCriteria { get; set; }
    }

    public class AdvancedFilter 
    {
        public bool IsAnd { get; set; }
        public AdvancedFilterConditions[] Conditions { get; set; }

    }

    public class AdvancedFilterConditions
    {
        public string ConditionOn { get; set; }
        /// <summary>
        /// Json.NET writes and reads this as the enum member's name rather than its number, so
        /// renaming an Operator member changes the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Alarms.Operator Operator { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// These display texts are for the UI only and are dropped from JSON, so they are null
        /// after deserialization until set again.
        /// </summary>
        [JsonIgnore]
        public string NameDisplayText { get; set; }
        [JsonIgnore]
        public string SelectedRuleDisplayText { get; set; }
        [JsonIgnore]
        public string SelectedValueDisplayText { get; set; }
    }

    /// <summary>
    /// JSON for data
    /// Range Based Query (Event time for last "T" number of days
    /// {
    ///     "MinTime": "T"
    /// }
    ///
    /// Custom Range Query (Event time between ["DT1", "DT2"]
    /// {
    ///     "MinTime": "DT1",
    ///     "MaxTime": "DT2"
    /// }
    /// </summary>
    public class AdditionalSearchCriteria
    {
        public string MinTime { get; set; }
        public string ExtraData { get; set; }
        public BookmarkData BookmarkData { get; set; }

        /// <summary>
        /// Left out of the JSON entirely when null, rather than written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AdvancedFilter AdvancedFilter { get; set; }
    }

    public class BookmarkData
    {
        /// <summary>
        /// An array, so one bookmark filter can name several owners.
        /// </summary>
        public string[] OwnerId { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Lists alarm configuration ids as strings, along with a flag for open alarms.
    /// </summary>
    public class AlarmData
    {
        public string[] AlarmConfigurationID { get; set; }
        public bool IsOpenAlarmInclude { get; set; }
    }

    /// <summary>
    /// The labels are const strings, so their values are compiled into every caller, and changing
    /// one means rebuilding those callers.
    /// </summary>
    public class EventResources
    {
        public const string Nvrs = "NVRs";

        public const string VideoChannels = "Video Channels";

        public const string AudioChannels = "Audio Channels";

        public const string OpenAlarms = "Open Alarms";
        public const string OperationalDatabases = "Operational Databases";
        public const string PartnerDetails = "Partner Details";
        public const string Relays = "Relays";
        public const string UppDateExpiration = "Upp Date Expiration";
        public const string VaxDoors = "Vax Doors";
        public const string LPRVideoSensors = "LPR Video Sensors";
        public const string EventListeners = "Event Listeners";
        public const string DigitalInputs = "Digital Inputs";
        public const string Cameras = "Cameras";
    }
}
