/*
 * Plain record of one alarm event: its alarm and configuration, source, event type as both a
 * number and a name, optional procedure, and start and end times.
 */
using System;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmEvent
    {
        public string AlarmConfigurationID { get; set; }
        public int AlarmID { get; set; }
        public DateTime EventEndTime { get; set; }
        public DateTime EventStartTime { get; set; }
        public int EventType { get; set; }
        public string EventTypeName { get; set; }
        public string? ProcedureID { get; set; }
        public string SourceID { get; set; }
    }
}
