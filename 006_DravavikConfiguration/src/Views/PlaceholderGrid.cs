/*
 * A Grid that turns every non-null value assigned to NavigationRequest into an execution of
 * NavigationRequestCommand, targeted at the nearest ancestor ConfigView, which is looked up on
 * first use and cached.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.Views;

/// <summary>
/// Plceholder grid that will be used in the "Secondary configs" grid
/// </summary>
class PlaceholderGrid : Grid
{
    /// <summary>
    /// Found lazily on the first non-null request and never looked up again.
    /// </summary>
    private ConfigView _parent;

    public static readonly DependencyProperty NavigationRequestProperty
        = DependencyProperty.Register("NavigationRequest", typeof(object), typeof(PlaceholderGrid),
        new PropertyMetadata(new PropertyChangedCallback((o, e) =>
        {
            // Null values are ignored, so clearing the property does not navigate; setting the
            // same value again does not call this callback at all.
            var placeholder = o as PlaceholderGrid;
            if (e.NewValue != null)
            {
                // get the main ConfigView
                placeholder._parent ??= TreeHelper.FindParent<ConfigView>(placeholder);
                // execute the navigation request
                RoutedCommands.NavigationRequestCommand.Execute(e.NewValue, placeholder._parent);
            }
        })));

    public object NavigationRequest
    {
        get { return GetValue(NavigationRequestProperty); }
        set { SetValue(NavigationRequestProperty, value); }
    }

    public PlaceholderGrid()
    : base()
    {
        Loaded += PlaceholderGrid_Loaded;
    }

    private void PlaceholderGrid_Loaded(object sender, RoutedEventArgs e)
    {
    }
}
