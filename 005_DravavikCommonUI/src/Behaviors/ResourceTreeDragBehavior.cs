using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Common.UI.Behaviors;

/// <summary>
/// A resource of the tree dragged with the left button goes out as a DraggableResource, the data the
/// layout cells' drops read (Monitoring's and the Mini's layouts, Configuration's views page). It
/// carries the resource's model, so the drop builds the cell's own tile and the tree keeps its own.
/// </summary>
public class ResourceTreeDragBehavior : Behavior<TreeView>
{
    protected override void OnAttached() => AssociatedObject.PreviewMouseMove += TreeView_PreviewMouseMove;

    protected override void OnDetaching() => AssociatedObject.PreviewMouseMove -= TreeView_PreviewMouseMove;

    private void TreeView_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed
            && (e.OriginalSource as FrameworkElement)?.DataContext is ResourceTreeItem { ResourceModel: { } resourceModel })
        {
            // A tile's mouse-up marks drops handled; this drag's drop must be taken.
            GenericConstants.IsDropOperationHandled = false;
            var data = new DataObject(typeof(DraggableResource), new DraggableResource { ResourceModel = resourceModel });
            DragDrop.DoDragDrop(AssociatedObject, data, DragDropEffects.Copy | DragDropEffects.Move);
        }
    }
}
