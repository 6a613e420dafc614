/*
 * Defines an attached boolean flag, false by default, that WPF passes down the element tree, so
 * each descendant reads the value set on its nearest ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common;

namespace Dravavik.Monitoring.Behaviors;

public static class SkipResizeBehavior
{
    public static readonly DependencyProperty SkipResizeProperty = DependencyProperty.RegisterAttached(
        "SkipResize",
        typeof(bool),
        typeof(SkipResizeBehavior),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// The cast holds because the property is registered as bool.
    /// </summary>
    public static bool GetSkipResize(DependencyObject obj) => 
        (bool)obj.GetValue(SkipResizeProperty);

    public static void SetSkipResize(DependencyObject obj, bool value) => 
        obj.SetValue(SkipResizeProperty, value);
}
