/*
 * Plain data shapes for licensing, registration, errors, date ranges and monitor layouts, mostly
 * fitted to Newtonsoft JSON through attributes that rename keys, drop nulls and write enums as
 * names. Monitor data is layered by inheritance into a request, a response and a VMDC subtype, and
 * a monitor can carry a VmdcMonitorExtraData. That extra data keeps its window state as an object
 * in memory but moves it through JSON as a nested JSON string. Serialization callbacks convert it
 * just before writing and just after reading.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.App
{
    /// <summary>
    /// The constructor stores both bounds as given and does not order Start and End. With no
    /// parameterless constructor, Json.NET builds it through this constructor, matching parameter
    /// names to JSON keys.
    /// </summary>
    public class DateRange
    {
        public DateTime End { get; set; }
        public DateTime Start { get; set; }

        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>
    /// Error payload made of a numeric code, message text and an optional list of named string
    /// arguments, which stays null when absent.
    /// </summary>
    public class ErrorModel
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public List<Argument> Arguments { get; set; }
    }

    public class Argument
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ResponseStatus
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// The dates are nullable, so missing values stay null rather than becoming DateTime.MinValue.
    /// </summary>
    public class LicenseInfo
    {
        public DateTime? ExpirationDate { get; set; }
        public string HardwareId { get; set; }
        public DateTime? IssueDate { get; set; }
        public List<LicenseModule> Modules { get; set; }
        public bool RasLicense { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// State is written and read as its enum member name, while Tier below has no converter and
        /// travels as its underlying number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public State State { get; set; }

        public string StateText { get; set; }
        public LicenseTier Tier { get; set; }
        public DateTime? UPP { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Used and Value are strings, so any count or limit they carry stays unparsed here.
    /// </summary>
    public class LicenseModule
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Used { get; set; }
        public string Value { get; set; }
    }

    public class CustomerInfo
    {
        /// <summary>
        /// Each property marked NullValueHandling.Ignore is left out of the JSON when null, so a
        /// partly filled customer sends only the fields that are set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string City { get; set; }

        /// <summary>
        /// Company, Email and Phone use explicit lowercase keys, while the other fields keep the
        /// property name as the key.
        /// </summary>
        [JsonProperty("company", NullValueHandling = NullValueHandling.Ignore)]
        public string Company { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Contact { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Country { get; set; }

        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Fax { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HardwareId { get; set; }

        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ProjectSite { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string State { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StreetAddress1 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StreetAddress2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ZIP { get; set; }
    }

    public class RegistrationInfo
    {
        public CustomerInfo CustomerInfo { get; set; }
        public Reseller Reseller { get; set; }
    }

    /// <summary>
    /// Follows the same null-omitting rule as CustomerInfo, with keys equal to the property names.
    /// </summary>
    public class Reseller
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Company { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Contact { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }
    }

    public class ExtendedLicenseInfo : LicenseInfo
    {
        public ActivationState ActivationState { get; set; }
        public bool ConnectedToInternet { get; set; }
        public RegistrationInfo RegistrationInfo { get; set; }
    }

    public class Country
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// Wraps customer and reseller under lowercase keys, unlike RegistrationInfo, whose keys are
    /// the property names.
    /// </summary>
    public class LicenseActivationPayload
    {
        [JsonProperty("customerInfo")] public CustomerInfo CustomerInfo { get; set; }

        [JsonProperty("reseller")] public Reseller Reseller { get; set; }
    }

    public class MonitorInfoRequest
    {
        public int? MonitorId { get; set; }
        public string MonitorName { get; set; }
        public string Name { get; set; }
        public string ClientMachineName { get; set; }
        public string LayoutSetting { get; set; }
        public string UserName { get; set; }
        public int TileNumber { get; set; }
        public int GridId { get; set; }
        public string Id { get; set; }
        public bool IsEnable { get; set; }
        public bool IsAutoLayout { get; set; }
        public string DetachedViewId { get; set; }
        public VmdcMonitorExtraData VmdcExtraData { get; set; }
    }

    public class MonitorInfoResponse : MonitorInfoRequest
    {
        public object ChangeIcon { get; set; }
        public object Description { get; set; }
        public bool Enabled { get; set; }
        public object EncoderOrder { get; set; }
        public bool Fixed { get; set; }

        /// <summary>
        /// ItemConverterType applies the enum-name converter to each array element, so permissions
        /// travel as an array of names.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public ResourcePermission[] Permissions { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ResourceType ResourceType { get; set; }
        public object RestrictedPermissions { get; set; }
        public object ShortcutNumber { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// The window state kept in the VMDC extra data, if any.
        /// </summary>
        public VMDC.VmdcWindowState GetWindowState() => VmdcExtraData?.GetWindowState();
    }

    /// <summary>
    /// Declares no members and differs from MonitorInfoResponse only by its type.
    /// </summary>
    public class VmdcMonitorInfo : MonitorInfoResponse
    {
    }

    /// <summary>
    /// WindowState holds the state for code and WindowStateData holds it for JSON. The two
    /// callbacks below keep them in step around each Json.NET write and read.
    /// </summary>
    public class VmdcMonitorExtraData
    {
        public bool Isdeleted { get; set; }
        public string SubscriberId { get; set; }
        public bool IsVmdc { get; set; }

        [JsonIgnore]
        public object WindowState { get; set; }

        /// <summary>
        /// Takes the JSON key WindowState, which the WindowState property gives up through
        /// JsonIgnore, so the nested state appears as a string value.
        /// </summary>
        [JsonProperty(PropertyName = "WindowState")]
        public string WindowStateData { get; set; }

        /// <summary>
        /// Used when writing, so type names are embedded in the nested JSON string.
        /// </summary>
        private static readonly JsonSerializerSettings Settings =
            new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.All};

        /// <summary>
        /// Used when reading, where the result type comes from the generic argument VmdcWindowState
        /// rather than from type names in the text.
        /// </summary>
        private static readonly JsonSerializerSettings ReadSettings =
            new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.None};
        public string IsDisabled { get; set; }
        public bool IsPrimaryMonitor { get; set; }

        /// <summary>
        /// The window state when it is a VMDC window state; otherwise null.
        /// </summary>
        public VMDC.VmdcWindowState GetWindowState() => WindowState as VMDC.VmdcWindowState;

        /// <summary>
        /// Json.NET runs this before writing the properties, so WindowStateData reflects the
        /// current WindowState, and a null state gives a null string. If serialization throws, the
        /// exception is swallowed and WindowStateData keeps its earlier value.
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            try
            {
                WindowStateData = WindowState != null ? JsonConvert.SerializeObject(WindowState, Settings) : null;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Json.NET runs this after all properties are read. Null, empty or whitespace-only text
        /// yields a null state. Text that fails to parse is swallowed, leaving WindowState as it
        /// was, which is null on a freshly created object.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            try
            {
                WindowState = !string.IsNullOrWhiteSpace(WindowStateData)
                    ? JsonConvert.DeserializeObject<VMDC.VmdcWindowState>(WindowStateData, ReadSettings)
                    : null;
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
