using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls;

/// <summary>
/// A button of a tile's header bar.
/// </summary>
public class HeaderButton : Button
{
}
