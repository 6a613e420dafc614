/*
 * View model for an overlay that raises OnClose either from its close command or after a timed
 * delay.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels;

internal class OverlayResizeVm : LocaleVm
{
    public event EventHandler OnClose;

    public OverlayResizeVm()
    {
        SubscribeLocaleChange();
    }

    private ICommand _closeDialogCommand;
    public ICommand CloseDialogCommand => _closeDialogCommand ??= new DelegateCommand(ExecuteCommand);

    private void ExecuteCommand()
    {
        OnClose?.Invoke(this, null!);
    }

    /// <summary>
    /// Waits inside a started task, then raises OnClose from that task; seconds are scaled to
    /// milliseconds, so 3 gives a 3000 ms wait.
    /// </summary>
    public void HideAfter(int seconds)
    {
        System.Threading.Tasks.Task.Factory.StartNew(
            () =>
            {
                System.Threading.Tasks.Task.Delay(seconds* 1000).Wait();
                ExecuteCommand();
            });
    }
}
