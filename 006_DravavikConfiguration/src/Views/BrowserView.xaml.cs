/*
 * User control that, once loaded, sets the browser emulation version and then points its web
 * browser at a fixed login page, exposing view-contract properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels;

namespace Dravavik.Configuration.Views
{
    public partial class BrowserView : UserControl, IInjectableView, IDetachableView
    {
        public bool IsStartup { get; set; }

        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Null when Tag is unset.
        /// </summary>
        public string Title => Tag?.ToString();

        public int ViewOrder { get; set; } = 3;

        public bool CanDetach { get; private set; } = true;

        public BrowserView()
        {
            InitializeComponent();

            // A fixed value, so every instance reports the same id.
            UniqueId = Guid.Parse("53da0440-2702-427c-a34a-121acff1a259");
            Loaded += BrowserView_Loaded;
        }

        private void BrowserView_Loaded(object sender, RoutedEventArgs e)
        {

            // Runs before Source is assigned, so the setting is in place when navigation starts.
            BrowserEmulation.SetBrowserEmulationVersion(BrowserEmulationVersion.Version11);

            // Navigate to a website
             _webBrowser.Source = new Uri("http://203.0.113.10/login.html");
        }
    }
}
