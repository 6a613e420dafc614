/*
 * Picks the preview DataTemplate for a GridVm by resource key, looked up from the nearest
 * enclosing UserControl. Every other item, and any container that is not a FrameworkElement, gets
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Monitoring.ViewModels;
using Control = System.Windows.Controls.Control;
using DataTemplate = System.Windows.DataTemplate;
using UserControl = System.Windows.Controls.UserControl;

namespace Dravavik.Monitoring.Helpers;

public class LayoutPreviewSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (container is FrameworkElement element && item != null)
        {
            if (item is GridVm grid)
            {
                // A null or whitespace TemplateKey falls back to Basic_Layout_1; for example, a
                // key of " " uses that default.
                var key = string.IsNullOrWhiteSpace(grid.TemplateKey)
                    ? LayoutTemplateKeys.Basic_Layout_1
                    : grid.TemplateKey;
                return TreeHelper.FindParent<UserControl>(element).TryFindResource(key) as DataTemplate;
            }
        }

        return null;
    }
}
