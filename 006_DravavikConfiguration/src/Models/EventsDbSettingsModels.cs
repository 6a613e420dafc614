/*
 * Events database settings and system event shapes, serialised with Newtonsoft.Json.
 * EventsDbSettingsModel nests a DatabaseConfiguration holding the connection details and a
 * SystemEvent. The event can in turn carry an AccessControlTypeEvent, an LPRTypeEvent and
 * ExtraData key-value items. EventDbCheckConnectionModel and EventDbCheckRemoteConnectionModel are
 * flat payloads for connection checks; the latter holds every field as a string, where
 * DatabaseConfiguration uses enums.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Configuration.Models
{
    public class EventsDbSettingsModel
    {
        /// <summary>
        /// The explicit camelCase names fix the JSON keys regardless of the serializer's naming
        /// settings.
        /// </summary>
        [JsonProperty("databaseConfiguration")]
        public DatabaseConfiguration DatabaseConfiguration { get; set; }
        [JsonProperty("systemEvent")]
        public SystemEvent SystemEvent { get; set; }
    }

    public class EventDbCheckConnectionModel
    {
        /// <summary>
        /// Current and new credentials travel together, so one payload describes both the existing
        /// login and its replacement.
        /// </summary>
        public string CurrentPassword { get; set; }
        public string CurrentUserName { get; set; }
        public string NewUserName { get; set; }
        public string NewPassword { get; set; }
    }

    public class EventDbCheckRemoteConnectionModel
    {
        public string ServerName { get; set; }
        /// <summary>
        /// DatabseName matches the property name in DatabaseConfiguration, so both produce the same
        /// JSON key under default naming.
        /// </summary>
        public string DatabseName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Both values are free strings here, whereas DatabaseConfiguration holds enums that
        /// StringEnumConverter writes by name.
        /// </summary>
        public string DatabaseType { get; set; }
        public string AuthenticationMode { get; set; }
    }

    public class AccessControlTypeEvent
    {
        public string AccessControlType { get; set; }
        public string SubEventType { get; set; }
        public string SourceType { get; set; }
        public string SourceName { get; set; }
        public Guid SourceId { get; set; }
        /// <summary>
        /// OriginSourceId is an int, unlike the Guid SourceId beside it.
        /// </summary>
        public int OriginSourceId { get; set; }
        public string OriginSourceType { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
        public int UserId { get; set; }
        public string NotificationType { get; set; }
        public int PartitionId { get; set; }
        public string CameraAssociationDevice { get; set; }
        public string CameraAssociationTime { get; set; }
        public string UserProfileImagePath { get; set; }
        public string StateValues { get; set; }
        public string Mode { get; set; }
        public string MessageXml { get; set; }
    }

    public class DatabaseConfiguration
    {
        /// <summary>
        /// The property is named AuthenticationMode but typed as AuthenticationType, and the JSON
        /// key follows the property name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationType AuthenticationMode { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public DatabaseType DatabaseType { get; set; }
        public string DatabseName { get; set; }
        public string Password { get; set; }
        public string ServerName { get; set; }
        public string UserName { get; set; }
    }

    public class ExtraDatum
    {
        public string Description { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class LPRTypeEvent
    {
        public string LPRType { get; set; }
        public string CamResourceId { get; set; }
        public string CamName { get; set; }
        public string PlateNumber { get; set; }
        public string ImagePath { get; set; }
        public string CutImagePath { get; set; }
        public int CountryId { get; set; }
        public string Country { get; set; }
        public string Provience { get; set; }
        public string VehicleVendorName { get; set; }
        public string VehicleClass { get; set; }
        public string VehicleColor { get; set; }
        public string PlateType { get; set; }
        /// <summary>
        /// Confidence and the GPS coordinates are doubles, and DetectionDateTime is a non-nullable
        /// DateTime, so missing values deserialise as 0 or DateTime.MinValue.
        /// </summary>
        public double Confidence { get; set; }
        public DateTime DetectionDateTime { get; set; }
        public double GPSLattitude { get; set; }
        public double GPSLongitude { get; set; }
        public int LocationID { get; set; }
        /// <summary>
        /// SourceId is a string here, while SystemEvent.SourceId is a Guid.
        /// </summary>
        public string SourceId { get; set; }
    }

    public class SystemEvent
    {
        /// <summary>
        /// AccessControlTypeEvent and LPRTypeEvent are both references, so an event may carry
        /// either, both or neither.
        /// </summary>
        public AccessControlTypeEvent AccessControlTypeEvent { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EventMode EventMode { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EventSourceName EventSourceName { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EventState EventState { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EventType EventType { get; set; }
        /// <summary>
        /// ExtraData and ExtraDataXml both exist, and nothing in the model keeps them in step.
        /// </summary>
        public List<ExtraDatum> ExtraData { get; set; }
        public string ExtraDataXml { get; set; }
        public int ID { get; set; }
        public LPRTypeEvent LPRTypeEvent { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Operation Operation { get; set; }
        public Guid OriginId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OriginType OriginType { get; set; }
        public Guid SourceId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public SourceType SourceType { get; set; }
        public DateTime Time { get; set; }
    }
}
