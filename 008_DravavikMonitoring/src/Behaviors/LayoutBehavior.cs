using System.Windows;

namespace Dravavik.Monitoring.Behaviors;

/// <summary>
/// Attached flag that marks a layout shown only as a preview (the layout catalogue), whose cells
/// take no players.
/// </summary>
public static class LayoutBehavior
{
    public static readonly DependencyProperty PreviewProperty = DependencyProperty.RegisterAttached(
        "Preview",
        typeof(bool),
        typeof(LayoutBehavior),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static bool GetPreview(DependencyObject obj) => (bool)obj.GetValue(PreviewProperty);

    public static void SetPreview(DependencyObject obj, bool value) => obj.SetValue(PreviewProperty, value);
}
