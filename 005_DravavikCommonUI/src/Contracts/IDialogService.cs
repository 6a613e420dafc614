using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts;

public interface IDialogService
{
    void ShowDialog(DialogVm dialogVm);
    void HideDialog(DialogVm dialogVm);
}
