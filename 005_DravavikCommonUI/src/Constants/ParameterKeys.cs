namespace Dravavik.Common.UI.Constants;

/// <summary>
/// Command parameters the views pass to the view models.
/// </summary>
public static class ParameterKeys
{
    /// <summary>
    /// Sent by a dialog's own close control, so the dialog is hidden and not only reverted.
    /// </summary>
    public const string DialogControl = "DialogControl";
}
