/*
 * Forwards a bindable bool to a routed command. Each time ShowSpinner changes on an attached
 * behavior, the new value is sent through RoutedCommands.ShowSpinnerCommand, with the nearest
 * enclosing UserControl as the command target.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.Behaviors
{
    public class SpinnerBridgeBehavior
        : Behavior<DependencyObject>
    {
        public bool ShowSpinner
        {
            get => (bool)GetValue(ShowSpinnerProperty);
            set => SetValue(ShowSpinnerProperty, value);
        }

        public static readonly DependencyProperty
            ShowSpinnerProperty =
            DependencyProperty.Register(
                nameof(ShowSpinner),
                typeof(bool),
                typeof(SpinnerBridgeBehavior),
                new PropertyMetadata(
                    (o, e) =>
                    {
                        var behavior =
                            (SpinnerBridgeBehavior)o;

                        // The change callback can run before the behavior is attached. Such a
                        // change is dropped here, and nothing replays it later when the behavior
                        // does attach.
                        if (behavior.AssociatedObject == null)
                            return;

                        // Searches upward from the associated object for the first UserControl
                        // ancestor. That control becomes the command target, so the spinner
                        // request is routed from it.
                        var userControl =
                            behavior.AssociatedObject
                                .FindParent<UserControl>();

                        // The parameter is read back from the property, so it is the new value,
                        // for example true when a binding flips from false to true.
                        RoutedCommands
                            .ShowSpinnerCommand
                            .Execute(
                                behavior.ShowSpinner,
                                userControl);
                    }));
    }
}
