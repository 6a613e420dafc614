/*
 * Record of one handling step on an alarm: the action, status, comments, description, handling
 * time, acting user, and the procedure, action and step it belongs to.
 */
using System;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmProcedure
    {
        public string AlarmAction { get; set; }
        public int AlarmID { get; set; }
        public string AlarmStatus { get; set; }
        public string Comments { get; set; }
        public DateTime HandleDateTime { get; set; }
        public string HandleDescription { get; set; }
        public string? ProcedureActionID { get; set; }
        public string ProcedureActionStepID { get; set; }
        public string? ProcedureID { get; set; }
        public string UserID { get; set; }
        public string? UserName { get; set; }
    }
}
