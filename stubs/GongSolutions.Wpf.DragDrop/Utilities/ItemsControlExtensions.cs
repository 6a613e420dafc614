// Stand-in for GongSolutions.Wpf.DragDrop.Utilities (package not served here): 006's Aux.cs imports the
// namespace; it holds the visual-tree helpers that this stand-in's DragDrop uses to find the item under the mouse.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
        /// <summary>The item container of <paramref name="itemsControl"/> that holds <paramref name="element"/>, or null.</summary>
        public static FrameworkElement GetItemContainer(this ItemsControl itemsControl, DependencyObject element)
        {
            var container = element;
            while (container != null && container != itemsControl)
            {
                if (itemsControl.ItemContainerGenerator.IndexFromContainer(container) >= 0)
                    return container as FrameworkElement;
                container = container is Visual ? VisualTreeHelper.GetParent(container) : LogicalTreeHelper.GetParent(container);
            }
            return null;
        }
    }
}
