/*
 * Holds string constants for search views, export formats, report column headers, filter field
 * names and comparison operator names. Because each value is const, it is copied into referencing
 * code at compile time, so changing one requires those callers to be rebuilt.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

/// <summary>
/// A class named Generic also exists in the Rules namespace with these members plus more; code that
/// imports both namespaces must qualify the name, or the reference is ambiguous.
/// </summary>
public static class Generic
{
    public const string SearchViewManager = "SearchViewManager";
    public const string Html = "Html";
    public const string Excel = "Excel";

    /// <summary>
    /// DATE and ACTION are upper case while the other headers use title case, and string equality
    /// with == is case sensitive.
    /// </summary>
    public const string ExportHeaderDate = "DATE";
    public const string ExportHeaderUser = "User";
    public const string ExportHeaderDeviceName = "Device name";
    public const string ExportHeaderAction = "ACTION";
    public const string NA = "N/A";
    /// <summary>
    /// Related and ExportHeaderRelated below hold the same text, Related.
    /// </summary>
    public const string Related = "Related";
    public const string Triggered = "Triggered";
    public const string ExportHeaderEventSearchReport = "Event Search Report";
    public const string ExportHeaderAlarmId = "Alarm Id";
    public const string ExportHeaderStartTime = "Start Time";
    public const string ExportHeaderEndTime = "End Time";
    public const string ExportHeaderTriggerResources = "Trigger Resources";
    public const string ExportHeaderAlarms = "Alarms";
    public const string ExportHeaderStatus = "Status";
    public const string ExportHeaderOwner = "Owner";
    public const string ExportHeaderRelated = "Related";
    public const string ExportHeaderProcedure = "Procedure";
    public const string ExportHeaderEventType = "Event Type";
    public const string ExportHeaderMessage = "Message";
    public const string ExportHeaderCardHolder = "Card Holder";
    public const string ExportHeaderCameraName = "Camera Name";
    public const string ExportHeaderPlateNumber = "Plate Number";
    public const string ExportHeaderProvidence = "Providence";
    public const string ExportHeaderCountryId = "Country Id";
    public const string ExportHeaderCountry = "Country";
    public const string ExportHeaderVehicleVendorName = "Vehicle Vendor Name";
    public const string ExportHeaderVehicleClass = "Vehicle Class";
    public const string ExportHeaderVehicleColor = "Vehicle Color";
    public const string ExportHeaderGPSLattitude = "GPSLattitude";
    public const string ExportHeaderGPSLongitude = "GPSLongitude";
    /// <summary>
    /// ExportHeaderPlateType holds List Type, not Plate Type, whereas LPRPlateType below is
    /// PlateType.
    /// </summary>
    public const string ExportHeaderPlateType = "List Type";
    public const string ExportHeaderConfidence = "Confidence";
    public const string ExportHeaderLocationID = "LocationID";
    public const string ExportHeaderResource = "Resource";
    public const string ExportHeaderEvent = "Event";
    public const string SubEventType = "SubEventType";
    public const string Message = "Message";
    public const string UserId = "UserId";
    /// <summary>
    /// Operator names from Equal through LessThanOrEqual are spelled exactly as their constant
    /// names.
    /// </summary>
    public const string Equal = "Equal";
    public const string NotEqual = "NotEqual";
    public const string Contains = "Contains";
    public const string GreaterThan = "GreaterThan";
    public const string GreaterThanOrEqual = "GreaterThanOrEqual";
    public const string LessThan = "LessThan";
    public const string LessThanOrEqual = "LessThanOrEqual";
    /// <summary>
    /// Field names without spaces, from PlateNumber through LPRConfidence; LPRCountry and
    /// LPRConfidence equal ExportHeaderCountry and ExportHeaderConfidence.
    /// </summary>
    public const string PlateNumber = "PlateNumber";
    public const string CountryId = "CountryId";
    public const string LPRCountry = "Country";
    public const string LPRVehicleVendorName = "VehicleVendorName";
    public const string LPRVehicleClass = "VehicleClass";
    public const string LPRVehicleColor = "VehicleColor";
    public const string LPRPlateType = "PlateType";
    public const string LPRConfidence = "Confidence";
}
