namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// One page of an alarm search report; an empty list ends the paging.
    /// </summary>
    public class AlarmQueryReportResult
    {
        public List<AlarmQueryReportObject> AlarmQueryReportList { get; set; } = new List<AlarmQueryReportObject>();
    }
}
