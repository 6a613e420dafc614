/*
 * Adds toggle and Shift-range selection to tree items whose DataContext is an ISelectableResource.
 * The press is swallowed and the work is done on release. A plain or Ctrl click flips the clicked
 * item's IsSelected. A Shift click, when something is already selected, clears every selection and
 * then selects the contiguous run between the first selected item and the clicked one, in the
 * order ParentTree's TreeViewItems are enumerated.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Search.Behaviors
{
    public class ResourceMultiSelection : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Used only on the Shift path; the TreeViewItems returned by FindVisualChildren make up
        /// the list that ranges are cut from.
        /// </summary>
        public static readonly DependencyProperty ParentTreeProperty = DependencyProperty.Register(nameof(ParentTree), typeof(TreeView), typeof(ResourceMultiSelection));
        public TreeView ParentTree
        {
            get => (TreeView)GetValue(ParentTreeProperty);
            set => SetValue(ParentTreeProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += Resource_MouseLeftButtonUp;
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonUp -= Resource_MouseLeftButtonUp;
            AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
        }

        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the press stops it from routing further, so only the release handler below
            // acts on the click.
            e.Handled = true;
        }

        private void Resource_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool IsLeftCtrlKeyPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool IsShiftKeyPresssed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            // Clicks on elements whose DataContext is not an ISelectableResource return early and
            // are left unhandled.
            var prevSelectedItem = (sender as FrameworkElement)?.DataContext as ISelectableResource;
            if (prevSelectedItem == null)
            {
                return;
            }

            if (IsShiftKeyPresssed)
            {
                var selectableList = ParentTree
                    .FindVisualChildren<TreeViewItem>()
                    .Select<TreeViewItem, ISelectableResource>(v => v.DataContext as ISelectableResource)
                    .Where(d => d != null).ToList();

                // If any item is already selected, select the range between the selected item and the item just clicked
                if (selectableList.Any(d => d != null && d.IsSelected))
                {
                    // The anchor is the first selected item in list order, not necessarily the
                    // item clicked last.
                    int currSelectedIndex = selectableList.IndexOf(selectableList.First(d => d.IsSelected));
                    int clickedItemIndex = selectableList.IndexOf(prevSelectedItem);

                    // Deselect all
                    selectableList.ForEach(v => v.IsSelected = false);

                    // If the clicked item is the anchor itself, or is not in the list (-1),
                    // everything stays deselected after the clear above.
                    if (currSelectedIndex != clickedItemIndex && currSelectedIndex != -1 && clickedItemIndex != -1)
                    {
                        // Worked example: anchor 5 and click 2 give count -3. It becomes count 3
                        // with start 2, and GetRange(2, 4) selects items 2 to 5 inclusive.
                        int count = clickedItemIndex - currSelectedIndex;

                        if (count < 0)
                        {
                            count = -count;
                            currSelectedIndex = clickedItemIndex;
                        }

                        selectableList.GetRange(currSelectedIndex, count + 1).ForEach(v => v.IsSelected = true);
                    }
                }
                else
                {
                    // A Shift click with nothing selected behaves like a plain click.
                    prevSelectedItem.IsSelected = !prevSelectedItem.IsSelected;
                }
            }
            else
            {
                prevSelectedItem.IsSelected = !prevSelectedItem.IsSelected;
            }

            e.Handled = true;
        }
    }
}
