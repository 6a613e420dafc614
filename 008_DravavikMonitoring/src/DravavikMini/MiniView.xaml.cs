/*
 * Lets the user pick either a folder or one or more .mp4 files through Windows Forms dialogs.
 * Either way, the chosen paths go as a string array to the command bound to browseButton. Whatever
 * consumes that command handles both sources through one parameter shape.
 */
using System.Windows;
using System.Windows.Controls;

using WinForms = System.Windows.Forms;

namespace Dravavik.Monitoring.DravavikMini
{
    /// <summary>
    /// Interaction logic for MiniView.xaml
    /// </summary>
    public partial class MiniView : UserControl
    {
        public MiniView()
        {
            this.InitializeComponent();
        }

        private void BrowseFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The folder path is wrapped in a one-element array so the command gets the same
            // string[] it gets from the multi-select file dialog.
            WinForms.FolderBrowserDialog folderBrowser = new WinForms.FolderBrowserDialog();
            folderBrowser.ShowNewFolderButton = true;
            var result = folderBrowser.ShowDialog();
            if(result == WinForms.DialogResult.OK)
            {
                // Runs only when the dialog returns OK. This needs a command bound to
                // browseButton.
                browseButton.Command.Execute(new string[] { folderBrowser.SelectedPath });
            }
        }

        private void BrowseFilesButton_Click(object sender, RoutedEventArgs e)
        {
            WinForms.OpenFileDialog openFileDialog = new WinForms.OpenFileDialog()
            {
                InitialDirectory = @"D:\",
                Title = "Browse .mp4 Files",

                CheckFileExists = true,
                CheckPathExists = true,

                DefaultExt = "mp4",
                Filter = "mp4 files (*.mp4)|*.mp4",
                FilterIndex = 2,
                RestoreDirectory = true,

                ReadOnlyChecked = true,
                ShowReadOnly = true,
                Multiselect = true
            };

            var result = openFileDialog.ShowDialog();
            if(result == WinForms.DialogResult.OK)
            {
                // Multiselect is on, so FileNames holds every selected file. They go to
                // browseButton's command, not one of this button's own.
                browseButton.Command.Execute(openFileDialog.FileNames);
            }
        }
    }
}
