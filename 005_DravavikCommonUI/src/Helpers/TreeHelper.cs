using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Searches up and down the visual tree.
/// </summary>
public static class TreeHelper
{
    /// <summary>
    /// The nearest ancestor of type <typeparamref name="T"/>, or null.
    /// </summary>
    public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
    {
        var parent = GetParent(child);
        while (parent != null && parent is not T)
        {
            parent = GetParent(parent);
        }
        return parent as T;
    }

    /// <summary>
    /// The nearest element, from <paramref name="source"/> (when <paramref name="includeSelf"/>)
    /// upwards, that is a <typeparamref name="T"/>; T may be an interface.
    /// </summary>
    public static DependencyObject VisualUpwardSearch<T>(DependencyObject source, bool includeSelf)
    {
        var current = includeSelf ? source : GetParent(source);
        while (current != null && current is not T)
        {
            current = GetParent(current);
        }
        return current;
    }

    /// <summary>
    /// Every descendant of type <typeparamref name="T"/>, depth first.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
    {
        if (parent == null) yield break;
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T t)
            {
                yield return t;
            }
            foreach (var descendant in FindVisualChildren<T>(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// The first descendant of type <typeparamref name="T"/>, or null.
    /// </summary>
    public static T GetVisualChildOfType<T>(DependencyObject parent) where T : DependencyObject
    {
        foreach (var child in FindVisualChildren<T>(parent))
        {
            return child;
        }
        return null;
    }

    private static DependencyObject GetParent(DependencyObject child) => child switch
    {
        null => null,
        Visual or System.Windows.Media.Media3D.Visual3D => VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child),
        _ => LogicalTreeHelper.GetParent(child)
    };
}
