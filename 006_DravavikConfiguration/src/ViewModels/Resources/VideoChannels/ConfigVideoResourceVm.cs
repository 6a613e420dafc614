using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels;

/// <summary>
/// A video channel in a configuration view's grid. LoadPreset keeps the player settings saved with
/// the channel's cell, and PresetNotifier hands them back when the view is saved.
/// </summary>
public class ConfigVideoResourceVm : VideoResourceVm, IConfigResource
{
    public object MetaInfo { get; set; }

    public bool ShowCustomHeader { get; set; }

    public IChangeNotifier ChangeNotifier { get; }

    public PresetSettings PresetNotifier { get; private set; }

    ResourceModel IConfigResource.ResourceModel
    {
        get => ResourceModel;
        set => ResourceModel = value;
    }

    public void LoadPreset(ViewItem viewItem)
    {
        PresetNotifier = new PresetSettings(viewItem?.Settings);
    }

    /// <summary>
    /// The settings of the channel's cell as loaded (ViewItem.Settings).
    /// </summary>
    public class PresetSettings(object settings)
    {
        public object GetModel() => settings;
    }
}
