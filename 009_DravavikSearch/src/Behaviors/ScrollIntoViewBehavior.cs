/*
 * Keeps a ListBox's selected item scrolled into view, once on attach and again after each
 * selection change that leaves an item selected. After a change, the scroll is queued on the
 * dispatcher instead of running inside SelectionChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;

namespace Dravavik.Search.Behaviors
{
    public class ScrollIntoViewBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            BringSelectedItemToView();
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection queues nothing.
            if (AssociatedObject.SelectedItem != null)
            {
                //ScrollIntoView is taking time to refresh the UI, so we call it on dispatcher
                AssociatedObject.Dispatcher.BeginInvoke((System.Action)BringSelectedItemToView, new object[] { });
            }
        }

        private void BringSelectedItemToView()
        {
            // Checked again because the selection can be cleared between queuing and running; this
            // also covers attaching with nothing selected.
            if (AssociatedObject.SelectedItem != null)
            {
                AssociatedObject.ScrollIntoView(AssociatedObject.SelectedItem);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }
    }
}
