using System.Windows.Input;

namespace Dravavik.Monitoring.Module.Commands;

/// <summary>
/// Routed commands of the monitoring views.
/// </summary>
public static class RoutedCommands
{
    /// <summary>
    /// Raised by a cell that is maximized (true) or restored (false); the grid container handles it.
    /// </summary>
    public static readonly RoutedCommand CellResizeCommand = new(nameof(CellResizeCommand), typeof(RoutedCommands));
}
