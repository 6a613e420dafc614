/*
 * String constants for the search module: export column headers for event, alarm and LPR reports,
 * export format names, JSON field names, filter operator names and LPR field keys. Several
 * constants share the same text but are separate, so changing one leaves the other as it was.
 */
namespace Dravavik.Search.Constants
{
    public static class Generic
    {
        public const string SearchViewManager = "SearchViewManager";

        public const string Html = "Html";

        public const string Excel = "Excel";

        /// <summary>
        /// Header text is taken literally and its casing varies: "DATE" and "ACTION" are upper case
        /// while "User" and "Device name" are not.
        /// </summary>
        public const string ExportHeaderDate = "DATE";

        public const string ExportHeaderUser = "User";

        public const string ExportHeaderDeviceName = "Device name";

        public const string ExportHeaderAction = "ACTION";

        public const string NA = "N/A";

        /// <summary>
        /// Related and ExportHeaderRelated both hold "Related".
        /// </summary>
        public const string Related = "Related";

        public const string Triggered = "Triggered";

        public const string ExportHeaderEventSearchReport = "Event Search Report";

        // Excel and PDF export headers
        public const string ExportHeaderAlarmId = "Alarm Id";

        public const string ExportHeaderStartTime = "Start Time";

        public const string ExportHeaderEndTime = "End Time";

        public const string ExportHeaderTriggerResources = "Triggered Resource";

        public const string ExportHeaderAlarms = "Alarms";

        public const string ExportHeaderStatus = "Status";

        public const string ExportHeaderOwner = "Owner";

        public const string ExportHeaderRelated = "Related";

        public const string ExportHeaderProcedure = "Procedure";

        /// <summary>
        /// This header has no space, unlike most of its neighbours.
        /// </summary>
        public const string ExportHeaderEventType = "EventType";

        public const string ExportHeaderMessage = "Message";

        // Lpr export headers
        public const string ExportHeaderCardHolder = "Card Holder";

        public const string ExportHeaderCameraName = "Camera Name";

        public const string ExportHeaderPlateNumber = "Plate Number";

        public const string ExportHeaderProvidence = "Providence";

        public const string ExportHeaderCountryId = "Country Id";

        public const string ExportHeaderCountry = "Country";

        public const string ExportHeaderVehicleVendorName = "Vehicle Vendor Name";

        public const string ExportHeaderVehicleClass = "Vehicle Class";

        public const string ExportHeaderVehicleColor = "Vehicle Color";

        /// <summary>
        /// These two headers and ExportHeaderLocationID are written without spaces, unlike the
        /// other LPR headers.
        /// </summary>
        public const string ExportHeaderGPSLattitude = "GPSLattitude";

        public const string ExportHeaderGPSLongitude = "GPSLongitude";

        /// <summary>
        /// The header text is "List Type", although the constant is named for plate type.
        /// </summary>
        public const string ExportHeaderPlateType = "List Type";

        public const string ExportHeaderConfidence = "Confidence";

        public const string ExportHeaderLocationID = "LocationID";

        public const string ExportHeaderResource = "Resource";

        public const string ExportHeaderEvent = "Event";

        //Json values
        public const string SubEventType = "SubEventType";

        /// <summary>
        /// Message holds the same text as ExportHeaderMessage.
        /// </summary>
        public const string Message = "Message";

        public const string UserId = "UserId";

        //Filter Operators Constants
        public const string Equal = "Equal";

        public const string NotEqual = "NotEqual";

        public const string Contains = "Contains";

        public const string GreaterThan = "GreaterThan";

        public const string GreaterThanOrEqual = "GreaterThanOrEqual";

        public const string LessThan = "LessThan";

        public const string LessThanOrEqual = "LessThanOrEqual";

        //LPR Constants
        public const string PlateNumber = "PlateNumber";

        public const string CountryId = "CountryId";

        /// <summary>
        /// LPRCountry matches ExportHeaderCountry's text, and LPRConfidence matches
        /// ExportHeaderConfidence.
        /// </summary>
        public const string LPRCountry = "Country";

        public const string LPRVehicleVendorName = "VehicleVendorName";

        public const string LPRVehicleClass = "VehicleClass";

        public const string LPRVehicleColor = "VehicleColor";

        public const string LPRPlateType = "PlateType";

        public const string LPRConfidence = "Confidence";
    }
}
