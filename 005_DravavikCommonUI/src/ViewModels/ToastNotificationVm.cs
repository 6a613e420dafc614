/*
 * Holds the bindable state of one toast notification: its text, an icon key, an info type and an
 * optional cancel command with the parameter to pass it; setting the info type also picks the
 * icon.
 */
using Prism.Mvvm;
using System.Windows.Input;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Common.UI.ViewModels;

public class ToastNotificationVm : LocaleVm
{
    private ICommand _cancelCommand;
    private object _cancelCommandParam;
    private string _iconKey;
    private string _text;
    private InfoType _infoType;

    public ICommand CancelCommand
    {
        get => _cancelCommand; 
        set => SetProperty(ref _cancelCommand, value);
    }

    public object CancelCommandParam 
    { 
        get => _cancelCommandParam; 
        set => SetProperty(ref _cancelCommandParam, value);
    }

    public string IconKey { get => _iconKey; set => SetProperty(ref _iconKey, value); }

    public string Text { get => _text; set => SetProperty(ref _text, value); }

    public InfoType InfoType
    {
        get => _infoType;
        // The callback runs only when the value really changes, so IconKey is derived only then:
        // Success gives the success icon, Failed the failed icon, and any other type the info
        // icon.
        set => SetProperty(ref _infoType, value, () =>
        {
            IconKey = (_infoType == InfoType.Success) ? IconKeys.Success :
                      (_infoType == InfoType.Failed) ? IconKeys.Failed : IconKeys.InfoIcon;
        });
    }
}
