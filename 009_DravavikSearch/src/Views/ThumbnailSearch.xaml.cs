/*
 * Code-behind for the thumbnail search view: on load it finds the host window, and when that
 * window closes it disposes the FvGrid control and the DataContext if that is IDisposable.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using static Dravavik.Common.SearchTypes;
using Dravavik.Common.UI.Controls.FloatingView;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Search.Views;
/// <summary>
/// Interaction logic for ThumbnailSearch.xaml
/// </summary>
public partial class ThumbnailSearch : UserControl, IModuleView, IInjectableView
{
    Window _parent;
    public int ViewOrder { get; set; }
    public bool IsStartup { get; set; }
    public Guid UniqueId { get; }

    public ThumbnailSearch()
    {
        InitializeComponent();
        IsStartup = true;
        ViewOrder = 1;
        this.Name = Thumbnail;
        Loaded += ThumbnailSearch_Loaded;
    }
    /// <summary>
    /// If no parent window is found yet, the handler stays attached and tries again on the next
    /// Loaded; once a window is found, the handler is detached so Closing is hooked only once.
    /// </summary>
    private void ThumbnailSearch_Loaded(object sender, RoutedEventArgs e)
    {
        var parent = _parent ?? TreeHelper.FindParent<Window>(this);
        if (parent == null)
            return;

        Loaded -= ThumbnailSearch_Loaded;
        _parent = parent;
        _parent.Closing += Parent_Closing;
    }
    private void Parent_Closing(object sender, CancelEventArgs e)
    {
        // The handler unhooks itself and drops the window reference before disposing, so it runs
        // at most once for each hook.
        _parent.Closing -= Parent_Closing;
        _parent = null;
        FvGrid.Dispose();
        (this.DataContext as IDisposable)?.Dispose();
    }
}
