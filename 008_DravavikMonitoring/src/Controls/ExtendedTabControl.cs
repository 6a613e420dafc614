using System.Windows.Controls;

namespace Dravavik.Monitoring.Controls;

/// <summary>
/// The tab strip of the mini view: a plain TabControl.
/// </summary>
public class ExtendedTabControl : TabControl
{
}
