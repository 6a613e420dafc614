/*
 * Chooses tree icon templates by delegating to the base TemplateSelector. For a ResourceTreeItem
 * it passes the item's ResourceVm instead, so the icon follows the wrapped view model. Null items
 * and containers that are not a FrameworkElement give null.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Monitoring.Persistence;
using GridVm = Dravavik.Monitoring.ViewModels.GridVm;
using UserControl = System.Windows.Controls.UserControl;

namespace Dravavik.Monitoring.Helpers;

public class TreeIconTemplateSelector : TemplateSelector
{
    private static Dictionary<string, DataTemplate> _cache = new();
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (container is FrameworkElement element && item != null)
        {
            // Any exception raised while selecting is swallowed and the method returns null, so a
            // failed lookup shows no template instead of throwing.
            try
            {
                if (item is ResourceTreeItem rti)
                {
                    return base.SelectTemplate(rti.ResourceVm, container);
                }
                return base.SelectTemplate(item, container);
            }
            catch (Exception)
            {
            }
        }

        return null;
    }

    private DataTemplate GetTemplate(string key, UserControl uc)
    {
        if (_cache.TryGetValue(key, out var result))
        {
            return result;
        }

        var template = uc.TryFindResource(key) as DataTemplate;
        if (template != null)
        {
            _cache.TryAdd(key, template);
        }

        return template;
    }
}
