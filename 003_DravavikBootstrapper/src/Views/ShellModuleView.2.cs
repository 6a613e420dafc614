/*
 * A tabbed shell view that passes show and hide player requests to the selected tab's item when
 * that item also implements IPlayerVisibilityController. Otherwise it does nothing.
 */
namespace Dravavik.Bootstrapper.Views
{
    using System.Windows.Controls;
    using Common.Contracts;

    public partial class ShellModuleView : UserControl, IPlayerVisibilityController
    { 
        public ShellModuleView()
        { 
            InitializeComponent(); 
        }

        /// <summary>
        /// Has an empty body, so selecting a tab causes no action here.
        /// </summary>
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
        }

        public void ShowPlayers()
        {
            (tabCtrl.SelectedItem as IPlayerVisibilityController)?.ShowPlayers();
        }

        public void HidePlayers()
        {
               (tabCtrl.SelectedItem as IPlayerVisibilityController)?.HidePlayers();
        }
    }
}
