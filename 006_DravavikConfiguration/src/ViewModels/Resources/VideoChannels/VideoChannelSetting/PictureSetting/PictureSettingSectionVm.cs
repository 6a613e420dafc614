using System.Collections.ObjectModel;
using Prism.Commands;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

/// <summary>
/// One section of a channel's picture settings: loads its editor rows from the device's options and
/// values, tracks their changes, and writes them back into the picture-setting model.
/// </summary>
public abstract class PictureSettingSectionVm : ChangeNotifier
{
    private bool _isStateValid;

    public string TitleKey { get; set; }

    public ObservableCollection<BindableBaseVm> Items { get; } = [];

    /// <summary>
    /// True once the device reported at least one value of this section.
    /// </summary>
    public bool IsStateValid
    {
        get => _isStateValid;
        set => SetProperty(ref _isStateValid, value);
    }

    /// <summary>
    /// Run whenever a row's value changes (but not while Reset restores them).
    /// </summary>
    public DelegateCommand SaveCommand { get; set; }

    public abstract object GetModel(PictureSettingModel pictureSetting);

    public abstract void LoadModel(object pictureSettingOptions, object pictureSetting);

    public abstract void RegisterProp();

    public abstract void Reset();
}
