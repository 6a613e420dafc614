using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Dravavik.Common.UI.Behaviors;

/// <summary>
/// An ItemsControl over a grid's cells, which are a plain list: it reads them again each time the
/// grid (its DataContext) reports a change of all its properties, as adding or removing a cell does.
/// </summary>
public class CellsRefreshBehavior : Behavior<ItemsControl>
{
    protected override void OnAttached()
    {
        AssociatedObject.DataContextChanged += ItemsControl_DataContextChanged;
        Follow(null, AssociatedObject.DataContext);
    }

    protected override void OnDetaching()
    {
        AssociatedObject.DataContextChanged -= ItemsControl_DataContextChanged;
        Follow(AssociatedObject.DataContext, null);
    }

    private void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => Follow(e.OldValue, e.NewValue);

    private void Follow(object oldGrid, object newGrid)
    {
        if (oldGrid is INotifyPropertyChanged old)
            old.PropertyChanged -= Grid_PropertyChanged;
        if (newGrid is INotifyPropertyChanged grid)
            grid.PropertyChanged += Grid_PropertyChanged;
    }

    private void Grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName))
            AssociatedObject?.Dispatcher.BeginInvoke(() => AssociatedObject?.Items.Refresh());
    }
}
