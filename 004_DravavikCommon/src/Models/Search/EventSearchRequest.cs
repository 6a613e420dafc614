/*
 * Carries the filters for an event search: a date range or day count, event types, source ids and
 * an operator type, plus paging by row or group and a sort that defaults to StartTime ascending.
 */
using System;

namespace Dravavik.Common.Models.Search
{
    public class EventSearchRequest
    {
        public string EndDate { get; set; }
        public string StartDate { get; set; }
        public String days { get; set; }
        public String[] eventTypes { get; set; }
        public String opreatorType { get; set; }
        public string queryJsonData { get; set; }
        public String[] sourceIds { get; set; }
        public int FetchFromRowOrGroupNumber { get; set; }
        public int NumberOfRowsOrGroupsToFetch { get; set; }
        /// <summary>
        /// The defaults apply whenever a caller or deserializer leaves these unset.
        /// </summary>
        public string SortBy { get; set; } = "StartTime";
        public string SortOrder { get; set; } = "asc";
    }

}
