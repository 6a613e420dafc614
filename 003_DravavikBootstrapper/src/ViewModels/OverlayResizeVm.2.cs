using Prism.Commands;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    /// <summary>
    /// Overlay VM
    /// </summary>
    internal class OverlayResizeVm : LocaleVm
    {

        /// <summary>
        /// Backing field for <see cref="CloseDialogCommand"/>
        /// </summary>
        private ICommand _closeDialogCommand;

        /// <summary>
        /// Occurs when [on close].
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlayResizeVm"/> class.
        /// </summary>
        public OverlayResizeVm()
        {
            SubscribeLocaleChange();
        }

        /// <summary>
        /// Gets the close dialog command.
        /// </summary>
        /// <value>
        /// The close dialog command.
        /// </value>
        public ICommand CloseDialogCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCommand));
            }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        private void ExecuteCommand()
        {
            // Passes null as the event arguments.
            OnClose?.Invoke(this, null);
        }

        /// <summary>
        /// Hides the loader background after the specified seconds
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        public void HideAfter(int seconds)
        {
            // Runs on a thread-pool thread, so OnClose is raised off the UI thread. Handlers that
            // touch the UI must marshal to it.
            Task.Factory.StartNew(() =>
            {
                // A value of 3 waits 3000 ms, and 0 closes at once. A negative value makes
                // Task.Delay throw, so OnClose is never raised.
                Task.Delay(seconds * 1000).Wait();
                ExecuteCommand();
            });
        }
    }
}
