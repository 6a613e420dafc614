using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls.PlayerControl;

/// <summary>
/// The clickable surface over a player in a layout cell; its click resizes the cell like a
/// double-click (ResourceView).
/// </summary>
public class PlayerAdapter : Button
{
}
