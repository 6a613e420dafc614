using System.Windows;

namespace Dravavik.Common.UI.Behaviors;

/// <summary>
/// The UI context of a window (the shell and each detached window set their hash code): inherited
/// down the visual tree, so a view can tell which window it is in and match that window's overlay
/// events.
/// </summary>
public static class UIContextBehavior
{
    public static readonly DependencyProperty UiContextProperty = DependencyProperty.RegisterAttached(
        "UiContext", typeof(object), typeof(UIContextBehavior),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static object GetUiContext(DependencyObject element) => element.GetValue(UiContextProperty);

    public static void SetUiContext(DependencyObject element, object value) => element.SetValue(UiContextProperty, value);
}
