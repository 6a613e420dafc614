/*
 * Adapts the shared browser resource view model to the configuration resource contract, adding
 * metadata and custom-header settings.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.WebPages;

public class ConfigBrowserResourceVm : BrowserResourceVm, IConfigResource
{
    public object MetaInfo { get; set; }
    public bool ShowCustomHeader { get; set; }
    public IChangeNotifier ChangeNotifier { get; }
    public ConfigBrowserResourceVm()
    {
    }

    /// <summary>
    /// The explicit interface property reads and writes the base class ResourceModel, so both
    /// contracts share one model.
    /// </summary>
    ResourceModel IConfigResource.ResourceModel
    {
        get => ResourceModel;
        set => ResourceModel = value;
    }
}
