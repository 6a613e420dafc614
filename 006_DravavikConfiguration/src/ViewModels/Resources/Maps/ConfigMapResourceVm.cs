using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// A map in a configuration view's grid.
/// </summary>
public class ConfigMapResourceVm : MapResourceVm, IConfigResource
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
