/*
 * Describes an access control event: its type, source and origin, message, date as text, user,
 * partition, camera link and state values. Json.NET leaves out the event label, image path and
 * card holder label.
 */
namespace Dravavik.Common.Models.VAX
{
    public class AccessControlEventModel
    {
        public string AccessControlType { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string EventLabel { get; set; }

        /// <summary>
        /// Written to JSON under its own property name, and as the enum member's name rather than
        /// its number.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(nameof(SubEventType))]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AccessControlEventType SubEventType { get; set; }
        public string SourceType { get; set; }
        public string SourceName { get; set; }
        public string SourceId { get; set; }
        public int OriginSourceId { get; set; }
        public string OriginSourceType { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string ImagePath { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Date and CameraAssociationTime are kept as strings; nothing here parses them.
        /// </summary>
        public string Date { get; set; }
        public int UserId { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string CardHolderLabel { get; set; }
        public string NotificationType { get; set; }

        public int PartitionId { get; set; }

        public string CameraAssociationDevice { get; set; }

        public string CameraAssociationTime { get; set; }

        public string UserProfileImagePath { get; set; }

        public string StateValues { get; set; }

        public string Mode { get; set; }

        public string MessageXml { get; set; }
    }
}
