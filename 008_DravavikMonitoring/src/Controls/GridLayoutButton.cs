using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Common.UI.Controls;

/// <summary>
/// A button that carries the resource dropped on it; GridContainerControl shares its
/// DraggableResource property to hand a drop to its command.
/// </summary>
public class GridLayoutButton : Button
{
    public static readonly DependencyProperty DraggableResourceProperty = DependencyProperty.Register(
        nameof(DraggableResource), typeof(DraggableResource), typeof(GridLayoutButton), new PropertyMetadata(null));

    public DraggableResource DraggableResource
    {
        get => (DraggableResource)GetValue(DraggableResourceProperty);
        set => SetValue(DraggableResourceProperty, value);
    }
}
