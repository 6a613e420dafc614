/*
 * Holds the paging, sorting and date-range parameters of an alarm search, with the query itself as
 * JSON text and the dates as plain strings.
 */
namespace Dravavik.Common.Models.Search
{
    public class AlarmSearchRequest
    {
        public int FetchFromRowNumber { get; set; }

        public int LastDays { get; set; }

        public int NumberOfRowsToFetch { get; set; }

        public string OpreatorType { get; set; }

        public string QueryJsonData { get; set; }

        public string SortBy { get; set; }

        public string SortOrder { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

    }
}
