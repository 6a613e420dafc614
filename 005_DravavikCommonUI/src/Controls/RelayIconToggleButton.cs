/*
 * A WPF toggle button that raises a synthetic MouseDown event on itself after each left-button
 * press it sees in preview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dravavik.Common.UI.Controls;

public class RelayIconToggleButton : ToggleButton
{

    public RelayIconToggleButton() : base()
    {
        // Passing true makes the handler run even when the press is already marked handled.
        this.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Preview_MouseLeftButtonDown), true);
    }

    private void Preview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Queued through the dispatcher, so the press finishes routing first; the new event keeps
        // its original Source.
        this.Dispatcher.BeginInvoke(() =>
        {
            var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = Mouse.MouseDownEvent,
                Source = e.Source
            };
            RaiseEvent(args);
        });
    }
}
