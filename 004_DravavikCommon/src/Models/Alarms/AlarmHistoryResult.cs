/*
 * Two history shapes: AlarmHistoryPayloads is one summary row with row and page-count data, and
 * AlarmHistoryResult wraps a list of full AlarmHistory rows.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmHistoryPayloads
    {
        public DateTime? AlarmEndDate { get; set; }
        public int AlarmID { get; set; }
        public DateTime? AlarmStartDate { get; set; }
        public string? AlarmStatus { get; set; }
        public bool IsFinalData { get; set; }
        public int RowId { get; set; }
        public int TotalPageCount { get; set; }
        public string? UserName { get; set; }
        /// <summary>
        /// Both string forms are excluded from JSON, so they stay null after deserialization until
        /// code sets them.
        /// </summary>
        [JsonIgnore]
        public string? AlarmStartDateString { get; set; }
        [JsonIgnore]
        public string? AlarmEndDateString { get; set; }
    }
    public class AlarmHistoryResult
    {
        public List<AlarmHistory>? AlarmHistories { get; set; }
    }
}
