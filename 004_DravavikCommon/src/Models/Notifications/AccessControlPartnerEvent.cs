/*
 * Model for an access control partner event, where MessageXml wraps the Message text in a fixed
 * XML envelope.
 */
using System;

namespace Dravavik.Common.Models.Notifications
{
   public class AccessControlPartnerEvent
    {
        public string SubEventType { get; set; }
        public string SourceType { get; set; }
        public string SourceName { get; set; }
        public Guid SourceId { get; set; }
        public int? OriginSourceId { get; set; }
        public string OriginSourceType { get; set; }
        public string Message { get; set; }
        public DateTime? Date { get; set; }
        public int UserId { get; set; }
        public string NotificationType { get; set; }
        public int? PartitionId { get; set; }
        public string CameraAssociationDevice { get; set; }
        public string CameraAssociationTime { get; set; }
        public string UserProfileImagePath { get; set; }
        public string StateValues { get; set; }
        public string Mode { get; set; }

        /// <summary>
        /// Returns null when Message is null or empty. Otherwise Message is inserted verbatim, so
        /// any markup in it becomes content of the xml element; for example, Message
        /// "&lt;a&gt;1&lt;/a&gt;" yields
        /// "&lt;root&gt;&lt;xml&gt;&lt;a&gt;1&lt;/a&gt;&lt;/xml&gt;&lt;/root&gt;".
        /// </summary>
        public string MessageXml
        {
            get
            {
                if (string.IsNullOrEmpty(Message))
                {
                    return null;
                }

                return "<root>" + "<xml>" + Message + "</xml>" + "</root>";
            }
        }
    }


}
