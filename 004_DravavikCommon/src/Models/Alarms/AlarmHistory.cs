/*
 * One alarm history row as exchanged in JSON, covering alarm identity, status, assignment, event,
 * handling and source. Only AlarmStartDate goes through DateTimeZoneConverter, so it is read as
 * UTC and held in local time. EventTime and HandleDateTime keep whatever Newtonsoft parses.
 */
using Dravavik.Common.Helpers;
using Newtonsoft.Json;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmHistory
    {
        public string? AlarmConfigurationID { get; set; }
        public List<AlarmExtraData>? AlarmExtraData { get; set; }
        public int AlarmID { get; set; }
        public string? AlarmName { get; set; }
        /// <summary>
        /// The converter shifts this value from UTC to local on read and treats it as local when
        /// converting back to UTC on write.
        /// </summary>
        [JsonConverter(typeof(DateTimeZoneConverter))]
        public DateTime AlarmStartDate { get; set; }
        public string? AlarmStatus { get; set; }
        public int AlarmStatusID { get; set; }
        public string? AssignToUserID { get; set; }
        public string? AssignToUserName { get; set; }
        public string? Comments { get; set; }
        public DateTime EventTime { get; set; }
        public int EventType { get; set; }
        public string? EventTypeName { get; set; }
        public string? EventDescription { get; set; }
        public int GroupID { get; set; }
        public DateTime HandleDateTime { get; set; }
        public string? HandleDescription { get; set; }
        public bool IsFinalData { get; set; }
        public int Priority { get; set; }
        public string? ProcedureID { get; set; }
        public string? ResourceName { get; set; }
        public string? SourceID { get; set; }
        public string SourceType { get; set; }

    }
}
