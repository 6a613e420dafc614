using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls.PlayerControl.CustomControl;

/// <summary>
/// Layer that a module view lays over its content (the configuration view holds one).
/// </summary>
public class OverlayControl : ContentControl
{
    /// <summary>
    /// Builds the shown content anew, once the view that holds it has loaded again.
    /// </summary>
    public void Reload()
    {
        var content = Content;
        Content = null;
        Content = content;
    }
}
