/*
 * Request parameters for fetching alarm details, filtered by alarm, status, date range, search
 * text and user. Paging is by row offset (FetchFromRowNumber) and count (NumberOfRowsToFetch), and
 * the sort field and order are free strings.
 */
using System;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmDetailsQuery
    {
        public string AlarmConfigurationData { get; set; }
        public int AlarmID { get; set; }
        public int AlarmStatusID { get; set; }
        public int FetchFromRowNumber { get; set; }
        public DateTime FromDate { get; set; }
        public bool IsADUser { get; set; }
        public int IsUserFirstNameLastName { get; set; }
        public int NumberOfRowsToFetch { get; set; }
        public string? SearchText { get; set; }
        public string SortBy { get; set; }
        public string SortOrder { get; set; }
        public DateTime ToDate { get; set; }
        public string? UserDetails { get; set; }
        public string? UserId { get; set; }
    }
}
