using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls.PlayerControl;

/// <summary>
/// The pan surface of a PTZ camera's player; its click resizes the cell like a double-click
/// (ResourceView).
/// </summary>
public class PTZPanControl : Button
{
}
