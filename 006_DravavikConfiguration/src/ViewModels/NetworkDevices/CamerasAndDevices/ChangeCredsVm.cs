/*
 * Holds a login and password for a credential-change prompt, with change notification, and a
 * cancel command set by whoever opens it. The constructor prefills the login.
 */
using System.Windows.Input;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

public class ChangeCredsVm : LocaleVm
{
    #region Properties

    public ICommand CancelCommand { get; set; }

    public string Login
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string Password
    {
        get;
        set => SetProperty(ref field, value);
    }

    #endregion

    #region cTor
    public ChangeCredsVm(string loginId) => Login = loginId;

    #endregion
}
