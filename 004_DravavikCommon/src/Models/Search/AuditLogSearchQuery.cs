/*
 * Describes an audit log search: a date range as strings, machine, user and text filters, device
 * and entry type filters, and a group window set by SessionFromGroupID and
 * NextRequiredSessionCount.
 */
namespace Dravavik.Common.Models.Search
{
    public class AuditLogSearchQuery
    {
        public string FromDate { get; set; }

        public string ToDate { get; set; }

        public string MachineName { get; set; }

        public string UserId { get; set; }

        public string SearchText { get; set; }

        public int SessionFromGroupID { get; set; }

        public int NextRequiredSessionCount { get; set; }

        public string AuditDeviceType { get; set; }

        public string AuditDeviceSubType { get; set; }

        public string AuditlogEntryType { get; set; }       

        public bool IsDashboardCalenderAuditLogs { get; set; }
    }
}
