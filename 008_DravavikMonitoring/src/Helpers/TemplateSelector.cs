using System.Windows;
using System.Windows.Controls;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Picks the DataTemplate keyed by the item's type name from the resources above the container.
/// </summary>
public class TemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item != null && container is FrameworkElement element)
            return element.TryFindResource(item.GetType().Name) as DataTemplate;
        return null;
    }
}
