/*
 * Keeps a Vmdc state record whose details travel as JSON text in ExtraData. VmdcExtraData is the
 * typed form used in code and is kept out of JSON. PopulateExtraData writes the typed object into
 * the string, and PopulateVmdcExtraData reads it back. Neither runs on its own, so a change on one
 * side only shows on the other after the matching call.
 */
using System;
using Newtonsoft.Json;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Models.VMDC
{
    public class VmdcStatePayload
    {
        public string AlarmMonitorId { get; set; }
        public int PanelOrder { get; set; }

        public string Command { get; set; }

        public string ExtraData { get; set; }

        [JsonIgnore]
        public VmdcExtraData VmdcExtraData { get; set; }

        public string SubscriberIds { get; set; }

        /// <summary>
        /// A null VmdcExtraData is written as the text null, which PopulateVmdcExtraData then reads
        /// back as null.
        /// </summary>
        public void PopulateExtraData()
        {
            ExtraData = JsonConvert.SerializeObject(VmdcExtraData);
        }

        /// <summary>
        /// Null or blank ExtraData leaves the current VmdcExtraData as it is rather than clearing
        /// it, and malformed JSON makes Json.NET throw.
        /// </summary>
        public void PopulateVmdcExtraData()
        {
            if (!string.IsNullOrWhiteSpace(ExtraData))
            {
                VmdcExtraData = JsonConvert.DeserializeObject<VmdcExtraData>(ExtraData);
            }
        }
    }

    public class VmdcExtraData
    {
        public string MonitorId { get; set; }
        public string Machine { get; set; }
        public string Command { get; set; }
        public string ViewName { get; set; }

        /// <summary>
        /// Only some members get explicit camel-case JSON names; the others use their C# names.
        /// </summary>
        [JsonProperty("monitorUId")]
        public string MonitorUId { get; set; }
        public string InitialVmdSubId { get; set; }
        /// <summary>
        /// PlayerId and PaneOrder start at -1 rather than 0. Json.NET keeps an initializer's value
        /// when the JSON lacks that key.
        /// </summary>
        public int PlayerId { get; set; } = -1;
        public string ResourceId { get; set; } = default(Guid).ToString();
        public int PaneOrder { get; set; } = -1;
        public string SubscriberIds { get; set; }
        public string PlayerStatus { get; set; } = string.Empty;

        [JsonProperty("targetMonitorId")]
        public string TargetMonitorId { get; set; }

        [JsonProperty("targetMonitor")]
        public MonitorInfoResponse TargetMonitor { get; set; }

        /// <summary>
        /// Starts as true, so JSON without this key reads as true.
        /// </summary>
        [JsonProperty("fromClient")]
        public bool FromClient { get; set; } = true;
    }
}
