/*
 * Notification view model that carries a message, an icon key and a cancel command with its
 * parameter for the view to bind. Setting InfoType also picks the icon.
 */
using System.Windows.Input;

using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.ViewModels;

public class VaxRunNotificationVm : LocaleVm
{
    private ICommand _cancelCommand;
    public ICommand CancelCommand
    {
        get { return _cancelCommand; }
        set { SetProperty(ref _cancelCommand, value); }
    }

    private object _cancelCommandParam;
    public object CancelCommandParam
    {
        get { return _cancelCommandParam; }
        set { SetProperty(ref _cancelCommandParam, value); }
    }

    private string _iconKey;
    public string IconKey
    {
        get { return _iconKey; }
        set { SetProperty(ref _iconKey, value); }
    }

    private string _text;
    public string Text
    {
        get { return _text; }
        set { SetProperty(ref _text, value); }
    }

    private InfoType _infoType;
    public InfoType InfoType
    {
        get { return _infoType; }
        set
        {
            SetProperty(ref _infoType, value, () =>
            {
                // Runs in the SetProperty callback, so it reads the newly stored _infoType.
                // Success and Failed get their own icons, and any other type gets the info icon.
                IconKey = _infoType == InfoType.Success ? IconKeys.Success : _infoType == InfoType.Failed ? IconKeys.Failed : IconKeys.InfoIcon;
            });
        }
    }
}
