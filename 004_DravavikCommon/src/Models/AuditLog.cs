/*
 * Carries one audit entry: who acted, from which client, session and address, and which operation
 * was done. The timestamp and the two device fields are computed, not stored.
 */
using System;

namespace Dravavik.Common.Models
{
    public class AuditLog
    {
        /// <summary>
        /// Reads the local clock on every access, so each read (serialization included) gives the
        /// current time, not the time the entry was built. The format is year-month-day, then a
        /// 24-hour time with seconds.
        /// </summary>
        public string ActionDateTime => DateTime.Now.ToString(@"yyyy-MM-dd HH\:mm\:ss");
        public string AuditDeviceSubType => "Desktop";
        public string AuditDeviceType => "Desktop";
        public string AuditEntryType { get; set; }
        public string AuditOperationType { get; set; }
        public string ClientIP { get; set; }
        public string ClientName { get; set; }
        public string ErrorKey { get; set; }
        public string ID { get; set; }
        public int Level { get; set; }
        public string MacAddress { get; set; }
        public string ParentID { get; set; }
        public string SessionID { get; set; }
        public string Token { get; set; }
        public string UserAction { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
    }
}
