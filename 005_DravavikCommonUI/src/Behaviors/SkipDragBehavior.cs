using System.Windows;

namespace Dravavik.Common.UI.Behaviors;

/// <summary>
/// Marks an element (and, inherited, its children) as one where a press must not start dragging
/// the layout cell it sits in, such as a button on the cell.
/// </summary>
public static class SkipDragBehavior
{
    public static readonly DependencyProperty SkipDragProperty = DependencyProperty.RegisterAttached(
        "SkipDrag", typeof(bool), typeof(SkipDragBehavior),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// False for a null element.
    /// </summary>
    public static bool GetSkipDrag(DependencyObject element) => element != null && (bool)element.GetValue(SkipDragProperty);

    public static void SetSkipDrag(DependencyObject element, bool value) => element.SetValue(SkipDragProperty, value);
}
