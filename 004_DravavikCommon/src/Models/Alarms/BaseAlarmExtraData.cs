/*
 * Alarm extra-data flags and partner and card-holder strings. VideoMode is written and read as its
 * enum name, so renaming a member changes the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Alarms
{
    public class BaseAlarmExtraData
    {
        public bool IsAnyResource { get; set; }
        public bool IsPartnerAlarm { get; set; }
        public string PartnerName { get; set; }
        public string SelectedCardHolders { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public VideoModeType VideoMode { get; set; }
    }
}
