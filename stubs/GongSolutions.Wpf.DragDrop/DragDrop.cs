// Stand-in for GongSolutions.Wpf.DragDrop's DragDrop attached properties (package not served here): they hand
// WPF's own drag and drop on to the project's IDropTarget handlers (006's DropHandler, ProcedureDetailsVm,
// TourContainerVm). IsDropTarget makes an element a drop target whose DragOver / Drop go to DropHandler, or to
// its DataContext when that is an IDropTarget; IsDragSource lets the items of an ItemsControl (in a TreeView the
// innermost one), or the element's DataContext, be dragged. Written from those callers; no drag adorners are drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        private static Point _dragStart;
        private static object _dragData;

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        public static bool GetIsDragSource(UIElement source) => (bool)source.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement source, bool value) => source.SetValue(IsDragSourceProperty, value);

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if (!(bool)e.NewValue)
                return;
            element.AllowDrop = true;
            element.DragEnter += OnDragOver;
            element.DragOver += OnDragOver;
            element.Drop += OnDrop;
        }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            element.PreviewMouseMove -= OnDragSourceMouseMove;
            if (!(bool)e.NewValue)
                return;
            element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
            element.PreviewMouseMove += OnDragSourceMouseMove;
        }

        /// <summary>
        /// Any left press arms a drag in this stub, even on a scroll bar or text box under the
        /// item, which the library leaves out of dragging.
        /// </summary>
        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(null);
            _dragData = GetDataUnder((UIElement)sender, e.OriginalSource as DependencyObject);
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragData == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var diff = _dragStart - e.GetPosition(null);
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var data = _dragData;
            _dragData = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormat, data),
                DragDropEffects.Copy | DragDropEffects.Move);
        }

        /// <summary>
        /// Only the single item under the mouse is dragged here; the library drags all selected
        /// items of a multi-select control.
        /// </summary>
        private static object GetDataUnder(UIElement source, DependencyObject hit)
        {
            if (source is TreeView)
            {
                // The innermost item under the mouse, not the top-level group that holds it.
                while (hit != null && hit is not TreeViewItem && hit != source)
                    hit = hit is Visual ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
                return (hit as TreeViewItem)?.DataContext;
            }
            if (source is ItemsControl itemsControl)
            {
                var container = itemsControl.GetItemContainer(hit);
                return container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            }
            return (source as FrameworkElement)?.DataContext;
        }

        /// <summary>
        /// With no DropHandler set, this stub falls back to the DataContext and otherwise ignores
        /// the drag; the library then uses its default handler, which moves or copies between item
        /// sources.
        /// </summary>
        private static IDropTarget GetHandler(UIElement element) =>
            GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget;

        private static DropInfo CreateDropInfo(UIElement element, DragEventArgs e)
        {
            var data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data;
            var insertIndex = 0;
            if (element is ItemsControl itemsControl)
            {
                insertIndex = itemsControl.Items.Count;
                var container = itemsControl.GetItemContainer(e.OriginalSource as DependencyObject);
                if (container != null)
                {
                    insertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    var position = e.GetPosition(container);
                    if (position.Y > container.ActualHeight / 2)
                        insertIndex++;
                }
            }
            return new DropInfo(data, insertIndex, GetInsertPosition(element, e));
        }

        // The target's own row: a TreeViewItem's header, as its height also covers its expanded children.
        private static RelativeInsertPosition GetInsertPosition(UIElement element, DragEventArgs e)
        {
            var row = element is TreeViewItem item ? item.Template?.FindName("PART_Header", item) as FrameworkElement : null;
            row ??= element as FrameworkElement;
            var y = row == null ? 0 : e.GetPosition(row).Y;
            // Only the middle half of the row is reported here, else None; the library also tells
            // whether the mouse is before or after the target item.
            return row != null && y > row.ActualHeight / 4 && y < row.ActualHeight * 3 / 4
                ? RelativeInsertPosition.TargetItemCenter
                : RelativeInsertPosition.None;
        }

        private static void OnDragOver(object sender, DragEventArgs e) => HandleDrag(sender, e, false);

        private static void OnDrop(object sender, DragEventArgs e) => HandleDrag(sender, e, true);

        // The handler's DragOver decides the effects; on a drop that it allows, Drop follows.
        private static void HandleDrag(object sender, DragEventArgs e, bool drop)
        {
            var element = (UIElement)sender;
            var handler = GetHandler(element);
            if (handler == null)
                return;
            var dropInfo = CreateDropInfo(element, e);
            handler.DragOver(dropInfo);
            if (drop && dropInfo.Effects != DragDropEffects.None)
                handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}
