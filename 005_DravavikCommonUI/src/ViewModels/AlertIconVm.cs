namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// An alert shown with the warning icon (006 app-server redundancy errors); AlertVm's template shows it.
/// </summary>
public class AlertIconVm : AlertVm
{
    public AlertIconVm()
    {
        ShowWarningIcon = true;
    }
}
