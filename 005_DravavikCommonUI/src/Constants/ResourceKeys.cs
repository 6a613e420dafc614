namespace Dravavik.Common.UI.Constants;

/// <summary>
/// Localisation lookup keys shared by the modules' dialogs.
/// </summary>
public static class ResourceKeys
{
    public static string ConfigureAccess = "ConfigureAccess";

    public static string ConfigureLPR = "ConfigureLPR";

    public static string SelectSearchRange = "SelectSearchRange";

    public static string SetEventSearchRange = "SetEventSearchRange";

    public static string SetSearchRange = "SetSearchRange";
}
