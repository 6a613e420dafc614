/*
 * EventGroupVm items get EventGroupModelTemplate; anything else, null included, gets
 * EventModelTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Search.ViewModels;

namespace Dravavik.Search.Helpers
{
    public class ComboItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EventModelTemplate { get; set; }

        public DataTemplate EventGroupModelTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item is EventGroupVm ? EventGroupModelTemplate : EventModelTemplate;
        }
    }
}
