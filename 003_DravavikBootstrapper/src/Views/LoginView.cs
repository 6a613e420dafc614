using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Dravavik.Bootstrapper.ViewModels;

namespace Dravavik.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        private bool _autoLoginTried;

        public LoginView()
        {
            InitializeComponent();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true for a URL to open in the default browser, since .NET
            // defaults it to false.
            var startInfo = new ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }

        // The first time the login screen shows, the stored auto-login (if on) signs in.
        private void LoginView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_autoLoginTried) return;
            _autoLoginTried = true;
            (DataContext as LoginVm)?.AutoLoginCommand.Execute();
        }

        // A PasswordBox does not bind its text; the typed value is also the current password of
        // the change form.
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginVm vm)
            {
                vm.Password = Password.Password;
                vm.CurrentPassword = Password.Password;
            }
        }

        private void NewPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginVm vm) vm.NewPassword = NewPassword.Password;
        }

        private void ConfirmPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginVm vm) vm.ConfirmPassword = ConfirmPassword.Password;
        }
    }
}
