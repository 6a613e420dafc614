using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.Behaviors;

/// <summary>
/// The views page's audio strip, over the cells of its AudioGridVm: a resource dropped on it goes to
/// the grid's AddAudioCommand, as Monitoring's grid container hands it to its audio strip.
/// </summary>
public class AudioStripBehavior : Behavior<ItemsControl>
{
    protected override void OnAttached()
    {
        AssociatedObject.Drop += ItemsControl_Drop;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Drop -= ItemsControl_Drop;
    }

    private void ItemsControl_Drop(object sender, DragEventArgs e)
    {
        // A cell that took the resource has handled the drop; one it refused bubbles here.
        if (e.Data.GetData(typeof(DraggableResource)) is DraggableResource resource
            && AssociatedObject.DataContext is AudioGridVm { AddAudioCommand: var command } && command.CanExecute(resource))
        {
            command.Execute(resource);
            e.Handled = true;
        }
    }
}
