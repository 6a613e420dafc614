/*
 * Alarm assignment data: AssignToQuery names the alarm, action, status, target user and handling
 * details, AlarmActionData wraps it under a Name, and User is a plain ID and name pair.
 */
using System;
using Newtonsoft.Json;

namespace Dravavik.Common.Models.Alarms
{
    public class AssignToQuery
    {
        public int AlarmID { get; set; }
        public int AlarmActionID { get; set; }
        public int AlarmStatusID { get; set; }
        public string AssignToUserID { get; set; }
        public string AssignToUserName { get; set; }
        public string? Comments { get; set; }
        public DateTime HandleDateTime { get; set; }
        public string HandleDescription { get; set; }
        /// <summary>
        /// ProcedureActionStepID is ignored in both directions, so it is never sent and is null
        /// after reading. ProcedureActionID is serialized normally.
        /// </summary>
        [JsonIgnore]
        public string ProcedureActionStepID { get; set; }
        public string ProcedureActionID { get; set; }
        public string? ProcedureID { get; set; }
    }
    public class AlarmActionData
    {
        public string Name { get; set; }
        public AssignToQuery Data { get; set; }
    }
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
