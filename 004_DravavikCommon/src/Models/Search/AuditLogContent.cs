using System;

namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// One audit log entry; comments mark the column each member shows as.
    /// </summary>
    public class AuditLogContent
    {
        public DateTime ActionDateTime { get; set; } // For Calender date of log
        public string AuditDeviceSubType { get; set; } // Use Client - original log column name its Context
        public string AuditDeviceType { get; set; } // To Use Client - original log column name Workstation (Old  - Module)
        public string AuditEntryType { get; set; } // to Use Event Type i.e Info or error or warning
        public string AuditOperationType { get; set; } // To use Event Type  -  i.e like settings or IClement or Muting etc
        public string ClientIP { get; set; }
        public string ClientName { get; set; }
        public string ErrorKey { get; set; }
        public int GroupID { get; set; }
        public string ID { get; set; }
        public bool IsFinalData { get; set; }
        public int? Level { get; set; }
        public string MacAddress { get; set; }
        public string ParentID { get; set; }
        public string SessionID { get; set; }
        public string Token { get; set; }
        public string UserAction { get; set; } //To use description - other
        public string UserID { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Ignored by JSON, so it is set on the client side only.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int Hierarchy { get; set; }
    }
}
