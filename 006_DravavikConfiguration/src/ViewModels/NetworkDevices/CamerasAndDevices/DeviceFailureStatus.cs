/*
 * Pairs a device name with the reason it failed, raising change notifications so a bound view
 * refreshes when either value is set.
 */
using Prism.Mvvm;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

public class DeviceFailureStatus : BindableBase
{
    #region Properties
    public string DeviceName
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string FailureReason
    {
        get;
        set => SetProperty(ref field, value);
    }

    #endregion
}
