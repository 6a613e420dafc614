using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls;

/// <summary>
/// A button that takes the keyboard focus before its click runs, so that a text box being edited
/// hands its value to its binding first (a save button then saves what was typed).
/// </summary>
public class FocusedButton : Button
{
    protected override void OnClick()
    {
        Focus();
        base.OnClick();
    }
}
