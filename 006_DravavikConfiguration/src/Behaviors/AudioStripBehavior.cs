using Microsoft.Xaml.Behaviors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.Behaviors;

/// <summary>
/// The views page's audio strip, over the cells of its AudioGridVm: a resource dropped on it goes to
/// the grid's AddAudioCommand, as Monitoring's grid container hands it to its audio strip, and the
/// cells are read again each time the grid reports a change of all its properties.
/// </summary>
public class AudioStripBehavior : Behavior<ItemsControl>
{
    protected override void OnAttached()
    {
        AssociatedObject.Drop += ItemsControl_Drop;
        AssociatedObject.DataContextChanged += ItemsControl_DataContextChanged;
        if (AssociatedObject.DataContext is INotifyPropertyChanged grid)
            grid.PropertyChanged += Grid_PropertyChanged;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Drop -= ItemsControl_Drop;
        AssociatedObject.DataContextChanged -= ItemsControl_DataContextChanged;
        if (AssociatedObject.DataContext is INotifyPropertyChanged grid)
            grid.PropertyChanged -= Grid_PropertyChanged;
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

    private void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is INotifyPropertyChanged oldGrid)
            oldGrid.PropertyChanged -= Grid_PropertyChanged;
        if (e.NewValue is INotifyPropertyChanged grid)
            grid.PropertyChanged += Grid_PropertyChanged;
    }

    private void Grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName))
            AssociatedObject?.Dispatcher.BeginInvoke(() => AssociatedObject?.Items.Refresh());
    }
}
