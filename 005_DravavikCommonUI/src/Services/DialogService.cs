using System.Windows;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Services;

/// <summary>
/// Shows and hides the global dialogs in the main window's dialog container, through the window's
/// DialogCommand binding (a null parameter hides the dialog shown). Runs on the UI thread.
/// </summary>
public class DialogService : IDialogService
{
    public void ShowDialog(DialogVm dialogVm) => Execute(dialogVm);

    public void HideDialog(DialogVm dialogVm) => Execute(null);

    private static void Execute(DialogVm dialogVm)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        if (!dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(() => Execute(dialogVm));
            return;
        }

        var window = Application.Current.MainWindow;
        if (window != null)
        {
            AppCommands.DialogCommand.Execute(dialogVm, window);
        }
    }
}
