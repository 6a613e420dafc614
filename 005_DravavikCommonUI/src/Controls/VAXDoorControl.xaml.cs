using System;
using System.Windows;
using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls;

public partial class VAXDoorControl : UserControl, IDisposable
{
    static VAXDoorControl()
    {
        // Reuses MapControl's header property and its default, so one setting drives both panels.
        MapControl.ShowHeaderProperty
            .AddOwner(typeof(VAXDoorControl));
    }
        
    public bool ShowHeader
    {
        // XAML and bindings bypass this wrapper, so add no logic here.
        get => (bool)GetValue(MapControl.ShowHeaderProperty);
        set => SetValue(MapControl.ShowHeaderProperty, value);
    }

    public VAXDoorControl()
    {
        InitializeComponent();
    }
        
    public void Dispose()
    {
    }
}
