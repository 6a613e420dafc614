namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

/// <summary>
/// A slider row: a value between the device's Min and Max.
/// </summary>
public class MinMaxVm : BindableBaseVm<double>
{
    public double? Min { get; }

    public double? Max { get; }

    public MinMaxVm(string titleKey, double? min, double? max, double value, bool hasValidDetails)
    {
        TitleKey = titleKey;
        Min = min;
        Max = max;
        _value = value;
        CanEnable = hasValidDetails;
        IsEnabled = hasValidDetails;
    }
}
