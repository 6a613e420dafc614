/*
 * Chooses tree item templates. ResourceTreeGroupItem instances get the template named by
 * ReferencedTemplateKey, found from the nearest enclosing UserControl and then cached. Other items
 * go to the base TemplateSelector, and exceptions during selection give null.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using UserControl = System.Windows.Controls.UserControl;

namespace Dravavik.Monitoring.Helpers;

public class TreeItemTemplateSelector : TemplateSelector
{
    /// <summary>
    /// The cache is static and shared by every instance, and it is keyed only by resource key: the
    /// first template found for a key is reused for any UserControl, and misses are not cached.
    /// </summary>
    static Dictionary<string, DataTemplate> _cache = new();
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (container is FrameworkElement element && item != null)
        {
            try
            {
                if (item is ResourceTreeGroupItem)
                {
                    var uc = TreeHelper.FindParent<UserControl>(element);
                    return GetTemplate(ReferencedTemplateKey, uc);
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

    public string ReferencedTemplateKey { get; set; }
}
