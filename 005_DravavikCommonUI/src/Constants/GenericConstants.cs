namespace Dravavik.Common.UI.Constants;

/// <summary>
/// State shared by every layout cell of the application.
/// </summary>
public static class GenericConstants
{
    /// <summary>
    /// A drag start clears it; the mouse-up, or an accepted drop, sets it, so the drops that
    /// follow in the same gesture are swallowed.
    /// </summary>
    public static bool IsDropOperationHandled { get; set; }
}
