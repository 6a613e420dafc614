using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Builds the view model of a resource from its model, and answers questions on resource types.
/// </summary>
public static class ResourceHelper
{
    private static IResourceService _resourceService;
    private static List<ExternalEventListener> _externalEvents = new List<ExternalEventListener>();

    /// <summary>
    /// Called once the services are loaded: keeps the external event sources at hand.
    /// </summary>
    public static void Init()
    {
        _resourceService = LocaleVm.Resolve<IResourceService>();
        _resourceService?.ExternalEventsStream.Subscribe(v => _externalEvents = v ?? new List<ExternalEventListener>());
    }

    /// <summary>
    /// The view model type that shows a resource of this model's type.
    /// </summary>
    public static Type GetResourceVmType(this ResourceModel resourceModel) => resourceModel?.ResourceType switch
    {
        ResourceType.VideoSource or ResourceType.PlaybackVideoSource or ResourceType.CameraRecorder or ResourceType.CameraPartner
            or ResourceType.Camera or ResourceType.AVG or ResourceType.Video or ResourceType.Analytic => typeof(VideoResourceVm),
        ResourceType.AudioSource or ResourceType.PlaybackAudioSource or ResourceType.AudioOutput or ResourceType.PlaybackAudioOutput
            or ResourceType.Audio or ResourceType.AudioRecorder or ResourceType.Microphone => typeof(AudioResourceVm),
        ResourceType.Map => typeof(MapResourceVm),
        ResourceType.Url => typeof(BrowserResourceVm),
        ResourceType.LPRSensorResource => typeof(LPRResourceVm),
        ResourceType.FacialRecognitionResource => typeof(FRResourceVm),
        ResourceType.VAXDoorResource => typeof(VAXDoorResourceVm),
        ResourceType.VAXActionPlanResource => typeof(VaxActionPlanResourceVm),
        ResourceType.Tour => typeof(TourResourceVm),
        ResourceType.View or ResourceType.Layout => typeof(ViewResourceVm),
        ResourceType.NVR => typeof(NvrResourceVm),
        _ => typeof(UnknownResourceVm)
    };

    /// <summary>
    /// The built view model of <paramref name="resourceModel"/>. With <paramref name="isCached"/>
    /// the application's view model cache (IResourceVmFactory) is asked first.
    /// </summary>
    public static ResourceVm GetResourceVm(this ResourceModel resourceModel, ISystemLogger logger = null, bool isCached = false)
    {
        if (resourceModel == null)
        {
            return null;
        }

        if (isCached && LocaleVm.Resolve<IResourceVmFactory>() is { } factory)
        {
            return factory.GetCachedVm<ResourceVm>(resourceModel, logger);
        }

        var resourceVm = (ResourceVm)Activator.CreateInstance(resourceModel.GetResourceVmType());
        resourceVm.ResourceModel = resourceModel;
        resourceVm.IconKey = resourceModel.GetResourceKey();
        resourceVm.Build();
        return resourceVm;
    }

    /// <summary>
    /// Resources kept only for playback (removed channels).
    /// </summary>
    public static bool IsRemovedChannel(this ResourceModel resourceModel) => resourceModel != null && IsSpecialGroupCategory(resourceModel.ResourceType);

    /// <summary>
    /// The playback-only types, which the resource lists group apart and show only on request.
    /// </summary>
    public static bool IsSpecialGroupCategory(this ResourceType resourceType) =>
        resourceType is ResourceType.PlaybackVideoSource or ResourceType.PlaybackAudioSource or ResourceType.PlaybackAudioOutput;

    /// <summary>
    /// A group's child is a resource unless it is a group itself.
    /// </summary>
    public static bool IsValidGroupResource(ResourceType resourceType) => resourceType != ResourceType.ResourceGroup;

    /// <summary>
    /// The icon key of the resource's type.
    /// </summary>
    public static string GetResourceKey(this ResourceModel resourceModel) => resourceModel?.ResourceType.ToString();

    public static string GetResourceVmIconKey(ResourceModel resourceModel) => resourceModel.GetResourceKey();

    /// <summary>
    /// The localized name of the resource's type.
    /// </summary>
    public static string GetDisplayCategory(ResourceModel resourceModel)
    {
        var key = resourceModel?.ResourceType.ToString() ?? string.Empty;
        return LocaleVm.Resolve<ILocaleService>()?.GetLocaleString(key) ?? key;
    }

    /// <summary>
    /// The localized text of a relay output's state; an offline relay reads Offline.
    /// </summary>
    public static string GetRelayOutputEventState(string eventState, bool isOffline)
    {
        var key = isOffline ? "Offline" : eventState ?? string.Empty;
        return LocaleVm.Resolve<ILocaleService>()?.GetLocaleString(key) ?? key;
    }

    /// <summary>
    /// The id of the access-control partner that owns the device.
    /// </summary>
    public static string GetVaxPartnerId(string deviceId) =>
        (_resourceService?.ExternalPartnersList ?? Array.Empty<ExternalPartner>())
        .FirstOrDefault(v => string.Equals(v.Id, deviceId, StringComparison.OrdinalIgnoreCase))?.Id;

    /// <summary>
    /// A tile for the source of an external event alarm.
    /// </summary>
    public static ResourceVm GetExternalEventResourceVm(string sourceId)
    {
        var source = _externalEvents.FirstOrDefault(v => string.Equals(v.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        return source == null ? null : new UnknownResourceVm { ResourceModel = new ResourceModel { Name = source.Name, ResourceType = ResourceType.ExternalEvent } };
    }

    /// <summary>
    /// A tile for an integration partner that raised an alarm; null when the source is no partner.
    /// </summary>
    public static ResourceVm GetPartnerResourceVm(string sourceId)
    {
        var partner = _resourceService?.ExternalPartnersList?.FirstOrDefault(v => string.Equals(v.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        return partner == null ? null : new UnknownResourceVm { ResourceModel = new ResourceModel { Name = partner.Name, ResourceType = ResourceType.PartnerResource } };
    }

    /// <summary>
    /// A tile for a recorder (NVR) that raised an alarm; null when the source is no recorder.
    /// </summary>
    public static ResourceVm GetNvrResourceVm(string sourceId)
    {
        var nvr = _resourceService?.NvrStreamModels?.FirstOrDefault(v => string.Equals(v.Id.ToString(), sourceId, StringComparison.OrdinalIgnoreCase));
        return nvr == null ? null : new UnknownResourceVm { ResourceModel = new ResourceModel { Id = nvr.Id, Name = nvr.Name, ResourceType = ResourceType.NVR } };
    }
}
