/*
 * JSON model of one event's details, covering access control, source, user, camera and
 * licence-plate fields; AlarmAdditionalInfo parses a JSON array of these and keeps the first.
 * Vehicle vendor, class and colour and the card-holder label read as "N/A" when blank, so "N/A" is
 * what gets serialized for them. DetectionDateTime is read as UTC and held in local time, and
 * DetectionDateTimeValue turns its unset default into null.
 */
using System;
using Newtonsoft.Json;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Models.Alarms
{
    public class EventDetailJson
    {
        public int AccessControlType { get; set; }
        public string? SubEventType { get; set; }
        public string? SourceType { get; set; }
        public string? SourceName { get; set; }
        public string? SourceId { get; set; }
        public uint OriginSourceId { get; set; }
        public string? OriginSourceType { get; set; }
        public string? Message { get; set; }
        public DateTime? Date { get; set; }
        public int UserId { get; set; }
        public string? NotificationType { get; set; }
        public int PartitionId { get; set; }
        public string? CameraAssociationDevice { get; set; }
        public string? CameraAssociationTime { get; set; }
        public string? UserProfileImagePath { get; set; }
        public string? StateValues { get; set; }
        public string Mode { get; set; }
        public LPRPartnerType LPRType { get; set; }
        public string? CamResourceId { get; set; }
        public string? CamName { get; set; }
        public string? PlateNumber { get; set; }
        public string? ImagePath { get; set; }
        public string? CutImagePath { get; set; }
        public int CountryId { get; set; }
        public string? Country { get; set; }
        public string? Provience { get; set; }
        /// <summary>
        /// These private backing properties are not serialized by Newtonsoft by default, so JSON
        /// flows only through the public wrappers below.
        /// </summary>
        private string _vehicleVendorName { get; set; }
        private string _vehicleClass { get; set; }
        private string _vehicleColor { get; set; }
        /// <summary>
        /// The getter replaces null, empty or whitespace with "N/A". For example, setting "  "
        /// reads back "N/A", and a serialize-then-deserialize round trip stores the literal "N/A".
        /// </summary>
        public string VehicleVendorName
        {
            get
            {
                return (string.IsNullOrWhiteSpace(_vehicleVendorName)) ? "N/A" : _vehicleVendorName;
            }
            set { _vehicleVendorName = value; }
        }
        public string VehicleClass
        {
            get
            {
                return (string.IsNullOrWhiteSpace(_vehicleClass)) ? "N/A" : _vehicleClass;
            }
            set { _vehicleClass = value; }
        }
        public string VehicleColor
        {
            get
            {
                return (string.IsNullOrWhiteSpace(_vehicleColor)) ? "N/A" : _vehicleColor;
            }
            set { _vehicleColor = value; }
        }
        /// <summary>
        /// Ignored by the serializer and computed on each read: it returns null when
        /// DetectionDateTime still holds default(DateTime), for example when the JSON had no
        /// detection time.
        /// </summary>
        [JsonIgnore]
        public DateTime? DetectionDateTimeValue
        {
            get
            {
                if (DetectionDateTime != default)
                {
                    return DetectionDateTime;
                }
                return null;
            }
        }
        public string? PlateType { get; set; }
        public double Confidence { get; set; }
        /// <summary>
        /// Read as UTC and converted to local time. If the property is missing it keeps
        /// default(DateTime), which DetectionDateTimeValue reports as null.
        /// </summary>
        [JsonConverter(typeof(DateTimeZoneConverter))]
        public DateTime DetectionDateTime { get; set; }
        public double GPSLattitude { get; set; }
        public double GPSLongitude { get; set; }
        public int LocationID { get; set; }
        /// <summary>
        /// EventLabel and CameraLabel are ignored by the serializer, so they are set only in
        /// memory.
        /// </summary>
        [JsonIgnore]
        public string? EventLabel { get; set; }
        [JsonIgnore]
        public string? CameraLabel { get; set; }
        /// <summary>
        /// Public but excluded from JSON, this backs CardHolderLabel. Only CardHolderLabel is
        /// serialized, and its "N/A" fallback applies to it.
        /// </summary>
        [JsonIgnore]
        public string? _cardHolderLabel { get; set; }
        public string CardHolderLabel
        {
            get
            {
                return (string.IsNullOrWhiteSpace(_cardHolderLabel)) ? "N/A" : _cardHolderLabel;
            }
            set { _cardHolderLabel = value; }
        }
    }
}
