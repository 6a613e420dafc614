using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.Behaviors
{
    /// <summary>
    /// A resource of the tree dragged with the left button goes out as a DraggableResource, the data a
    /// ConfigResourceContainer's drop reads (as Monitoring's resource tree drags it).
    /// </summary>
    public class ResourceTreeDragBehavior : Behavior<TreeView>
    {
        protected override void OnAttached() => AssociatedObject.PreviewMouseMove += TreeView_PreviewMouseMove;

        protected override void OnDetaching() => AssociatedObject.PreviewMouseMove -= TreeView_PreviewMouseMove;

        private void TreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed
                && (e.OriginalSource as FrameworkElement)?.DataContext is ResourceTreeItem { ResourceVm: { } resourceVm })
            {
                // A click on a cell leaves the drop flag set; a drag from the tree starts a new drop.
                GenericConstants.IsDropOperationHandled = false;
                var data = new DataObject(typeof(DraggableResource), new DraggableResource { MonitoringResource = resourceVm });
                DragDrop.DoDragDrop(AssociatedObject, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
    }
}
