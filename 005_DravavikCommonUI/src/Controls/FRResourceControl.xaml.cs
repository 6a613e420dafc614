namespace Dravavik.Common.UI.Controls;

using System;
using System.Windows;
using System.Windows.Controls;

using Views;

/// <summary>
/// Interaction logic for FRResourceControl.xaml
/// </summary>
public partial class FRResourceControl : UserControl, IDisposable
{
    public FRResourceControl()
    {
        InitializeComponent();
    }

    static FRResourceControl()
    {
        // Shares MapControl's ShowHeader property, so both controls use the same property and
        // default value.
        MapControl.ShowHeaderProperty.AddOwner(typeof(FRResourceControl));
    }

    /// <summary>
    /// Shows the bar at the top of the tree
    /// </summary>
    public bool ShowHeader
    {
        get { return (bool)GetValue(MapControl.ShowHeaderProperty); }
        set { SetValue(MapControl.ShowHeaderProperty, value); }
    }

    public void Dispose()
    {
    }
}
