/*
 * A login view whose hyperlinks open their target through the shell's default handler.
 */
namespace Dravavik.Bootstrapper.Views
{ 
    using System.Windows.Controls;
    using System.Windows.Navigation;

    public partial class LoginView : UserControl
    {
        public LoginView()
        { 
            InitializeComponent();

        }
           

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {

            // With UseShellExecute set, Process.Start opens the URL through the shell instead of
            // treating it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
