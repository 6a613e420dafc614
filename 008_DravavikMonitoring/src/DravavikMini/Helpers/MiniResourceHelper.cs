using System.IO;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Monitoring.DravavikMini;

/// <summary>
/// Turns a local media file into a resource of the player: an .mp3 is an audio source, anything
/// else a video source, named after the file, with the file's full path as its description. The
/// resource is added to the resource service's list, so the layouts find it by its id.
/// </summary>
public class MiniResourceHelper
{
    private readonly IResourceService _resourceService;

    public MiniResourceHelper(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public ResourceModel CreateResourceModel(string filePath)
    {
        var resourceModel = new ResourceModel
        {
            Id = Guid.NewGuid(),
            Name = Path.GetFileName(filePath),
            Description = Path.GetFullPath(filePath),
            ResourceType = ".mp3".Equals(Path.GetExtension(filePath), StringComparison.OrdinalIgnoreCase)
                ? ResourceType.AudioSource
                : ResourceType.VideoSource,
            Enabled = true,
            Visible = true
        };
        var resources = _resourceService.ResourceStreamModels?.ToList() ?? new List<ResourceModel>();
        resources.Add(resourceModel);
        _resourceService.RefreshResourceModelList(resources, _resourceService.ResourceGroupModel);
        return resourceModel;
    }
}
