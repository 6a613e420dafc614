/*
 * Localisation lookup keys for the dialogs. Every key's value repeats its member name exactly,
 * underscores included.
 */
namespace Dravavik.Common.UI.Constants;

/// <summary>
/// Localisation lookup keys shared by the modules' dialogs.
/// </summary>
public static class ResourceKeys
{
    /// <summary>
    /// These are static fields, not constants, so code can reassign a key at run time and every
    /// later lookup through it changes. They also can't be used where a constant is required.
    /// </summary>
    public static string ConfigureAccess = "ConfigureAccess";

    public static string ConfigureLPR = "ConfigureLPR";

    public static string SelectSearchRange = "SelectSearchRange";

    public static string SetEventSearchRange = "SetEventSearchRange";

    public static string SetSearchRange = "SetSearchRange";

    /// <summary>
    /// The value keeps the underscore, as the member name does.
    /// </summary>
    public static string Removed_Channels = "Removed_Channels";

    public static string Audio_Channels = "Audio_Channels";

    public static string Speaker_Channels = "Speaker_Channels";

    public static string RelayOutput = "RelayOutput";

    public static string DigitalInput = "DigitalInput";

    public static string Tour = "Tour";

    public static string Web_Pages = "Web_Pages";

    public static string Video_Channels = "Video_Channels";

    public static string View = "View";

    public static string Map = "Map";

    public static string LPRSensorResource = "LPRSensorResource";

    public static string VaxDoorResource = "VaxDoorResource";

    public static string VaxActionPlan = "VaxActionPlan";
}
