using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels;

/// <summary>
/// An audio channel in a configuration view (the audio row of a view's grid).
/// </summary>
public class ConfigAudioResourceVm : AudioResourceVm, IConfigResource
{
    public object MetaInfo { get; set; }

    public bool ShowCustomHeader { get; set; }

    public IChangeNotifier ChangeNotifier { get; }

    ResourceModel IConfigResource.ResourceModel
    {
        get => ResourceModel;
        set => ResourceModel = value;
    }
}
