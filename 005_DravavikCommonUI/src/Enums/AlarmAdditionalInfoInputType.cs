namespace Dravavik.Common.UI.Enums;

/// <summary>
/// What the ids of an AlarmAdditionalInfoQuery name (its InputType).
/// </summary>
public static class AlarmAdditionalInfoInputType
{
    /// <summary>Alarm and event ids.</summary>
    public const int Event = 1;

    /// <summary>Access-control (VAX door) event ids.</summary>
    public const int AccessControl = 2;
}
