/*
 * Implements plain, Ctrl and Shift click selection for a TreeView by setting IsSelected on the
 * ISelectableResource data contexts of its TreeViewItems. Mouse-down selects an unselected item on
 * a plain click right away. Mouse-up handles the other cases: Ctrl toggles, Shift selects a
 * contiguous run, and a plain release over a selected item reduces the selection to that item.
 * Both handlers rebuild the item list from ParentTree on each click, so ParentTree must be set
 * first. Both handlers share one pivot index that anchors Shift ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Monitoring.Behaviors {
    public class ResourceSelectionBehavior : Behavior<FrameworkElement> {
        public TreeView ParentTree {
            get { return (TreeView)GetValue(ParentTreeProperty); }
            set { SetValue(ParentTreeProperty, value); }
        }

        public bool IsSelected {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty ParentTreeProperty =
            DependencyProperty.Register("ParentTree", typeof(TreeView), typeof(ResourceSelectionBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ResourceSelectionBehavior), new PropertyMetadata(false));

        #region Overrides

        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += Resource_MouseLeftButtonUp;
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
        }

        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            ISelectableResource resource = (sender as FrameworkElement)?.DataContext as ISelectableResource;
            bool ctrlModifier = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool shiftModifier = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            // A plain press on an already selected item is left unhandled here, so a
            // multi-selection survives until release, where mouse-up collapses it to this item.
            if (Mouse.LeftButton == MouseButtonState.Pressed
                && !ctrlModifier
                && !shiftModifier
                && !resource.IsSelected) {
                List<ISelectableResource> children =
                    ParentTree.FindVisualChildren<TreeViewItem>().Select(v => v.DataContext as ISelectableResource).ToList();

                children.ForEach(v => v.IsSelected = false);

                resource.IsSelected = true;
                // The pivot is the item's position in the list order returned by
                // FindVisualChildren, and the Shift range on mouse-up is measured from it.
                _pivotIndex = children.IndexOf(resource);

                e.Handled = true;
            }
        }
        #endregion

        private void Resource_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            bool ctrlModifier = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool shiftModifier = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            ISelectableResource resource = (sender as FrameworkElement)?.DataContext as ISelectableResource;
            List<ISelectableResource> children =
                ParentTree.FindVisualChildren<TreeViewItem>().Select(v => v.DataContext as ISelectableResource).ToList();
            int currentIndex = children.IndexOf(resource);

            // With Shift and an existing selection, the old selection is replaced by the run
            // between the pivot and the clicked item. With Shift and nothing selected, the clicked
            // item becomes the only selection and the new pivot.
            if (shiftModifier) {
                if (children.Any(d => d.IsSelected)) {
                    var pivotIndex = _pivotIndex;
                    var currIndex = currentIndex;

                    children.ForEach(v => v.IsSelected = false);

                    if (pivotIndex != -1 && pivotIndex < children.Count && currIndex != -1) {
                        // Example: pivot 5 and click at 2 give range 4 and start 2, so GetRange(2,
                        // 4) selects indices 2 through 5, both ends included.
                        int range = Math.Abs(currIndex - pivotIndex) + 1;

                        if (currIndex < pivotIndex) {
                            pivotIndex = currIndex;
                        }

                        children.GetRange(pivotIndex, range).ForEach(v => v.IsSelected = true);
                    }
                }
                else {
                    resource.IsSelected = true;
                    _pivotIndex = currentIndex;
                }
            }
            else {
                if (ctrlModifier) {
                    resource.IsSelected = !resource.IsSelected;
                }
                else {
                    // Reached only after mouse-down declined the click because the item was
                    // already selected. All other selections are cleared and this item becomes the
                    // pivot.
                    if (!ctrlModifier && resource.IsSelected) {
                        children.ForEach(v => v.IsSelected = false);
                        resource.IsSelected = true;
                        _pivotIndex = currentIndex;
                    }
                }
            }


            e.Handled = true;
        }

        /// <summary>
        /// Static, so every instance of this behavior shares one pivot, and it starts at 0 until a
        /// click sets it.
        /// </summary>
        private static int _pivotIndex;
    }
}
