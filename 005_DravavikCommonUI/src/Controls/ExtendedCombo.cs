/*
 * A ComboBox that brings SelectedIndex back in line with SelectedItem whenever the index has been
 * lost. It checks on load, on visibility and selection changes, and 300 ms after the drop-down
 * closes. It raises its own ScrollChanged when the drop-down list is scrolled to its bottom, and
 * it can stop arrow keys and the wheel from changing the selection while closed. The drop-down's
 * ScrollViewer is taken from its scroll events, so it can be scrolled back to the top when the
 * list closes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dravavik.Common.UI.Controls
{
    public class ExtendedCombo : ComboBox
    {
        private ScrollViewer _scrollViewer;
        public static readonly DependencyProperty AllowMultiSelectionProperty =
            DependencyProperty.Register(
                nameof(AllowMultiSelection),
                typeof(bool),
                typeof(ExtendedCombo),
                new PropertyMetadata(false));

        /// <summary>
        /// When true, arrow keys and the mouse wheel are swallowed while the drop-down is closed;
        /// the open list still reacts to them.
        /// </summary>
        public static readonly DependencyProperty DisableArrowKeysProperty =
            DependencyProperty.Register(
                nameof(DisableArrowKeys),
                typeof(bool),
                typeof(ExtendedCombo),
                new PropertyMetadata(false));

        public ExtendedCombo()
        {
            Loaded += ExtendedCombo_Loaded;
            IsVisibleChanged += ExtendedCombo_IsVisibleChanged;
            DropDownClosed += ExtendedCombo_DropDownClosed;
            SelectionChanged += ExtendedCombo_SelectionChanged;
            PreviewKeyDown += ExtendedCombo_PreviewKeyDown;
            PreviewMouseWheel += ExtendedCombo_PreviewMouseWheel;
        }

        public event ScrollChangedEventHandler ScrollChanged;

        public bool AllowMultiSelection
        {
            get => (bool)GetValue(AllowMultiSelectionProperty);
            set => SetValue(AllowMultiSelectionProperty, value);
        }

        public bool DisableArrowKeys
        {
            get => (bool)this.GetValue(DisableArrowKeysProperty);
            set => this.SetValue(DisableArrowKeysProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The scroll hook is attached only when the template has a part with this name.
            var scroll = (ScrollViewer)GetTemplateChild("DropDownScrollViewer");
            if (scroll != null)
            {
                scroll.ScrollChanged += OnScrollChanged;
            }
        }

        protected virtual void OnScrollChanged(ScrollChangedEventArgs e)
        {
            ScrollChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Scrolls the list back to the top for the next opening, waits 300 ms, then restores the
        /// index. Exceptions are caught here because an async void handler has no caller to pass
        /// them to.
        /// </summary>
        private async void ExtendedCombo_DropDownClosed(object sender, System.EventArgs e)
        {
            try
            {
                if (_scrollViewer != null)
                {
                    _scrollViewer.ScrollToHome();
                }

                await Task.Delay(300);
                RestoreSelectedIndex();
            }
            catch (System.Exception)
            {
            }
        }

        private void ExtendedCombo_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RestoreSelectedIndex();
        }

        private void ExtendedCombo_Loaded(object sender, RoutedEventArgs e)
        {
            RestoreSelectedIndex();
        }

        private void ExtendedCombo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is ExtendedCombo combo)
            {
                // Marking the preview event handled keeps the closed ComboBox from stepping its
                // selection with the arrow keys.
                var disable = this.DisableArrowKeys && !combo.IsDropDownOpen &&
                              (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right);
                if (disable)
                {
                    e.Handled = true;
                }
            }
        }

        private void ExtendedCombo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ExtendedCombo combo && this.DisableArrowKeys && !combo.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }

        private void ExtendedCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RestoreSelectedIndex();
        }

        /// <summary>
        /// Raises ScrollChanged only near the bottom: with ScrollableHeight 500, an offset of 499
        /// passes because it is over 498, and 498 does not. A list that fits without scrolling
        /// returns early.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _scrollViewer = e.OriginalSource as ScrollViewer;
            if (_scrollViewer != null && _scrollViewer.ScrollableHeight == 0)
            {
                return;
            }
            if (_scrollViewer.VerticalOffset > _scrollViewer.ScrollableHeight - 2)
            {
                OnScrollChanged(e);
            }
        }

        /// <summary>
        /// Acts only when an item is set but the index is -1. IndexOf is tried first; if that
        /// fails, the first item whose ToString matches case-insensitively is used, so a
        /// SelectedItem shown as "North" picks an item shown as "north". Setting the index can
        /// raise SelectionChanged, which calls back here, but the index is then no longer -1, so
        /// the work does not repeat.
        /// </summary>
        private void RestoreSelectedIndex()
        {
            if (this.SelectedItem != null && this.SelectedIndex == -1 && this.Items.Count > 0)
            {
                this.SelectedIndex = this.Items.IndexOf(this.SelectedItem);
                if (this.SelectedIndex == -1)
                {
                    var searchValue = this.SelectedItem.ToString();
                    var i = -1;

                    foreach (var item in this.Items)
                    {
                        i++;
                        if (string.Equals(item.ToString(), searchValue, System.StringComparison.OrdinalIgnoreCase))
                        {
                            this.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }
    }
}
