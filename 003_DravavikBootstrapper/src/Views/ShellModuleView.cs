using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;


namespace Dravavik.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ShellModuleView.xaml
    /// </summary>
    public partial class ShellModuleView : UserControl,IPlayerVisibilityController
    {
        public ShellModuleView()
        {
            InitializeComponent();
        }

        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selectors inside the modules raise this too; only a pick of a module's tab runs the
            // module's tab-click hook.
            if (e.OriginalSource == tabCtrl && tabCtrl.SelectedItem is FrameworkElement { DataContext: ViewModelBase module })
                module.TabClickedCommand.Execute(null);
        }

        // The module tabs are up after the first login: the last display is restored now.
        private void ModuleView_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.ShellVm)?.LoadStateCommand.Execute(null);
        }

        /// <summary>
        /// This forwards only to the selected tab, and only if that tab implements the interface.
        /// Otherwise it does nothing.
        /// </summary>
        public void ShowPlayers()
        {
            if (tabCtrl.SelectedItem is IPlayerVisibilityController playerSwitch)
                playerSwitch.ShowPlayers();
        }

        /// <summary>
        /// Hidden tabs are not touched; only the selected one is asked to hide its players.
        /// </summary>
        public void HidePlayers()
        {
            if (tabCtrl.SelectedItem is IPlayerVisibilityController playerSwitch)
                playerSwitch.HidePlayers();
        }
    }
}
