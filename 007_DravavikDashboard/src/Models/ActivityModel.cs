using Dravavik.Dashboard.ViewModels.ActivityMapping;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// Activities per day: key "yyyy-MM-dd", value the activity category names of that day.
    /// </summary>
    public class ActivityModel
    {
        public Dictionary<string, List<string>> Data { get; set; }
    }

    /// <summary>
    /// Body of the audit-log-by-category request.
    /// </summary>
    public class ActivityMappingRequestData
    {
        public string AuditlogEntryType { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }

    /// <summary>
    /// One cell of the activity calendar.
    /// </summary>
    public class CalendarDay
    {
        public DateTime Date { get; set; }
        public List<ActivityItemVm> Activities { get; set; }
    }
}
