/*
 * Request parameters for a page of alarm history, filtered by alarm, status, user and date range.
 * Paging uses a page number and rows per page rather than a row offset, and sorting is optional.
 */
using System;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmHistoryQuery
    {
        public string AlarmConfigurationData { get; set; }
        public int AlarmID { get; set; }
        public int AlarmStatusID { get; set; }
        public string UserDetails { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int IsUserFirstNameLastName { get; set; }
        public int PageNumber { get; set; }
        public int NumberOfRowsToFetch { get; set; }
        public string? SortBy { get; set; }
        public string? SortOrder { get; set; }
    }
}
