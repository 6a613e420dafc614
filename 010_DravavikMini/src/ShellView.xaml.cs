/*
 * Main window code-behind that takes a system logger at construction and logs unhandled exceptions
 * from both the UI dispatcher and the AppDomain. It ends the application when the window closes
 * and shows or hides global dialogs through the diagCtrl dialog control.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dravavik.Common;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Mini
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : Window
    {
        private readonly Common.Contracts.ISystemLogger _logger;

        public ShellView(Common.Contracts.ILoggerFactory loggerFactory)
        {
            InitializeComponent();
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException; ;
            Closed += ShellView_Closed;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This only logs; an AppDomain-level unhandled exception still ends the process after
            // the handler returns.
            _logger.Error(e.ExceptionObject.ToString());
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _logger.Error("UI Error : ", e.Exception);
            // Marking the exception handled keeps the UI thread running instead of terminating the
            // app.
            e.Handled = true;
        }

        private void ShellView_Closed(object sender, EventArgs e)
        {
            // Shutdown ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }

        private void DialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialogVm = e.Parameter as DialogVm;
            // Non-global dialogs are ignored here, while a null or non-DialogVm parameter hides
            // whatever dialog is showing.
            if (dialogVm != null && !dialogVm.IsGlobal)
                return;

            if (dialogVm == null)
                diagCtrl.HideDialog();
            else
                diagCtrl.ShowDialog(dialogVm);
        }
    }
}
