using System.Windows.Input;

namespace Dravavik.Common.UI.Commands;

/// <summary>
/// Commands that a window of the application handles for the whole window.
/// </summary>
public static class AppCommands
{
    /// <summary>Parameter: the DialogVm to show, or null to hide the dialog shown.</summary>
    public static readonly RoutedUICommand DialogCommand = new RoutedUICommand(nameof(DialogCommand), nameof(DialogCommand), typeof(AppCommands));

    /// <summary>Parameter: the monitor number of the window.</summary>
    public static readonly RoutedUICommand MonitorIdNotifyCommand = new RoutedUICommand(nameof(MonitorIdNotifyCommand), nameof(MonitorIdNotifyCommand), typeof(AppCommands));
}
