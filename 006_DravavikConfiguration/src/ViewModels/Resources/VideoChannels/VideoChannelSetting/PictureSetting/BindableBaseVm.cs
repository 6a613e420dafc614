using System;
using Prism.Mvvm;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

/// <summary>
/// One editor row of a picture-setting section. The section routes ValueChanged by TitleKey.
/// </summary>
public abstract class BindableBaseVm : BindableBase
{
    private bool _isEnabled;

    public string TitleKey { get; set; }

    /// <summary>
    /// Whether the device's options allow editing this value at all; the section enables the row
    /// only while this holds.
    /// </summary>
    public bool CanEnable { get; set; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    public event Action<object, object> ValueChanged;

    protected void OnValueChanged(object value) => ValueChanged?.Invoke(this, value);
}

public abstract class BindableBaseVm<T> : BindableBaseVm
{
    protected T _value;

    public T Value
    {
        get => _value;
        set
        {
            if (SetProperty(ref _value, value))
            {
                OnValueChanged(value);
            }
        }
    }

    /// <summary>
    /// Restores a stored value and always raises ValueChanged, so the section takes it over.
    /// </summary>
    public void ResetValue(T value)
    {
        _value = value;
        RaisePropertyChanged(nameof(Value));
        OnValueChanged(value);
    }
}
