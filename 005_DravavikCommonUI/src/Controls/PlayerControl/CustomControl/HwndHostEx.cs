using System.Windows.Forms.Integration;

namespace Dravavik.Common.UI.Controls.PlayerControl.CustomControl;

/// <summary>
/// The host of a player's native window. The windows that hold players (shell, detached views)
/// recognise keys raised from inside a player by this type and route them back into WPF focus
/// handling.
/// </summary>
public class HwndHostEx : WindowsFormsHost
{
}
