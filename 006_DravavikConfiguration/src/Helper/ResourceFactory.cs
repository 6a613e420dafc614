using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;
using Dravavik.Configuration.ViewModels.Resources.Common;
using Dravavik.Configuration.ViewModels.Resources.Maps;
using Dravavik.Configuration.ViewModels.Resources.Tours;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels;
using Dravavik.Configuration.ViewModels.Resources.Views;
using Dravavik.Configuration.ViewModels.Resources.WebPages;

namespace Dravavik.Configuration.Helper;

/// <summary>
/// Builds the configuration view model (Config*ResourceVm) of a resource, as ResourceHelper builds
/// the monitoring one; types without a configuration view model get the monitoring one.
/// </summary>
public static class ResourceFactory
{
    /// <summary>
    /// Each call builds a new view model; <paramref name="isCached"/> is kept for the callers, as the
    /// shared cache is ConfigResourceVmFactory, which builds through here.
    /// </summary>
    public static ResourceVm GetResourceVm(ResourceModel resourceModel, ISystemLogger logger = null, bool isCached = false)
    {
        if (resourceModel == null)
        {
            return null;
        }

        var type = GetResourceVmType(resourceModel.ResourceType);
        if (type == null)
        {
            return resourceModel.GetResourceVm(logger, false);
        }

        var resourceVm = (ResourceVm)Activator.CreateInstance(type);
        resourceVm.ResourceModel = resourceModel;
        resourceVm.IconKey = resourceModel.GetResourceKey();
        resourceVm.Build();
        return resourceVm;
    }

    private static Type GetResourceVmType(ResourceType resourceType) => resourceType switch
    {
        ResourceType.VideoSource or ResourceType.PlaybackVideoSource or ResourceType.Camera => typeof(ConfigVideoResourceVm),
        ResourceType.AudioSource or ResourceType.PlaybackAudioSource or ResourceType.AudioOutput or ResourceType.PlaybackAudioOutput
            or ResourceType.Audio or ResourceType.Microphone => typeof(ConfigAudioResourceVm),
        ResourceType.Map => typeof(ConfigMapResourceVm),
        ResourceType.Url => typeof(ConfigBrowserResourceVm),
        ResourceType.LPRSensorResource => typeof(ConfigLPRResourceVm),
        ResourceType.VAXDoorResource => typeof(ConfigVAXDoorResourceVm),
        ResourceType.VAXActionPlanResource => typeof(ConfigVAXActionPlanResourceVm),
        ResourceType.Tour => typeof(ConfigTourResourceVm),
        ResourceType.View or ResourceType.Layout => typeof(ConfigViewResourceVm),
        ResourceType.DigitalInput => typeof(ConfigDigitalResourceVm),
        ResourceType.RelayOutput => typeof(ConfigRelayResourceVm),
        _ => null
    };
}
