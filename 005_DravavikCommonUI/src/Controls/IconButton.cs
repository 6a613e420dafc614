using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls;

/// <summary>
/// A button of the shell's bars.
/// </summary>
public class IconButton : Button
{
}
