using System.Windows;
using System.Windows.Input;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Common.UI.Commands;

/// <summary>
/// Commands that controls raise up the visual tree to the view or window hosting them.
/// </summary>
public static class GlobalRoutedCommands
{
    /// <summary>Parameter: the FloatingVmWrapper to show in the nearest floating view container.</summary>
    public static readonly RoutedUICommand FloatingViewCommand = new RoutedUICommand(nameof(FloatingViewCommand), nameof(FloatingViewCommand), typeof(GlobalRoutedCommands));

    /// <summary>Mouse on a custom header, which drags the window hosting it.</summary>
    public static readonly RoutedUICommand MouseDownCommand = new RoutedUICommand(nameof(MouseDownCommand), nameof(MouseDownCommand), typeof(GlobalRoutedCommands));
    public static readonly RoutedUICommand MouseMoveCommand = new RoutedUICommand(nameof(MouseMoveCommand), nameof(MouseMoveCommand), typeof(GlobalRoutedCommands));
    public static readonly RoutedUICommand MouseUpCommand = new RoutedUICommand(nameof(MouseUpCommand), nameof(MouseUpCommand), typeof(GlobalRoutedCommands));

    /// <summary>Parameter: the module view that became active in its window.</summary>
    public static readonly RoutedUICommand NotifyActiveModuleCommand = new RoutedUICommand(nameof(NotifyActiveModuleCommand), nameof(NotifyActiveModuleCommand), typeof(GlobalRoutedCommands));

    /// <summary>
    /// Each time the module view becomes visible, it reports itself to its window as the active
    /// module, whose states the window's resize and full-screen follow.
    /// </summary>
    public static void NotifyActiveModuleWhenVisible(this FrameworkElement view) => view.IsVisibleChanged += (_, _) =>
    {
        if (view.IsVisible)
            NotifyActiveModuleCommand.Execute(view, view.FindParent<Window>());
    };
}
