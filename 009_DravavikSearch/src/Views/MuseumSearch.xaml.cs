/*
 * Hosts the museum search view and ties its cleanup to the closing of its containing window. When
 * loaded it looks up that window; once found, it stops listening for Loaded and subscribes to the
 * window's Closing event. That handler detaches itself, disposes FvGrid and disposes the data
 * context if it is disposable. If no window is found, the next Loaded tries again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Controls.FloatingView;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Search.Views
{
    /// <summary>
    /// Interaction logic for MuseumSearch.xaml
    /// </summary>
    public partial class MuseumSearch : UserControl, IModuleView, IInjectableView
    {
        public int ViewOrder { get; set; } = 2;

        private Window _parent;

        public MuseumSearch()
        {
            InitializeComponent();
            Name = SearchTypes.Museum;
            Loaded += MuseumSearch_Loaded;
        }

        private void MuseumSearch_Loaded(object sender, RoutedEventArgs e)
        {
            if (_parent == null)
                _parent = TreeHelper.FindParent<Window>(this);
            if (_parent != null)
            {
                Loaded -= MuseumSearch_Loaded;
                _parent.Closing += Parent_Closing;
            }

        }

        private void Parent_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _parent.Closing -= Parent_Closing;
            _parent = null;
            FvGrid.Dispose();
            (DataContext as IDisposable)?.Dispose();
        }

        public bool IsStartup { get; set; }
        public Guid UniqueId { get; }
    }
}
