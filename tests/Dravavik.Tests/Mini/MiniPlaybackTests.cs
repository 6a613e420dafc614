/*
 * Makes a resource model from an empty temporary .mp4 file with MiniResourceHelper and drops it on
 * a ResourceContainerVm through ChangeResourceCommand. It then checks that exactly one play
 * request reached the resource service. That request must carry the cell's video tile's UIModel
 * and use the file's absolute URI as its device URI. TilePlaybackTests.Register hooks the service
 * so that each play is added to the played list.
 */
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using MiniResourceService = Dravavik.Mini.Services.MiniResourceService;
using Dravavik.Monitoring.DravavikMini;
using Dravavik.Monitoring.ViewModels;
using Dravavik.Tests.CommonUI;
using Xunit;

namespace Dravavik.Tests.Mini;

/// <summary>
/// A media file the Mini adds plays from the file itself once it is dropped on a cell of the layout.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class MiniPlaybackTests
{
    [Fact]
    public void AMediaFileDroppedOnACellOfTheMiniPlaysFromTheFile()
    {
        var video = Path.Combine(Directory.CreateTempSubdirectory("mini").FullName, "clip.mp4");
        // An empty file is enough: the type is taken from the file name, as the MP3 check below
        // shows.
        File.WriteAllText(video, "");
        IResourceService resourceService = new MiniResourceService(null, null, null, new LoggerFactory(), null);
        var played = new List<UIModel>();
        TilePlaybackTests.Register(resourceService, played);
        var model = new MiniResourceHelper(resourceService).CreateResourceModel(video);
        var cell = new ResourceContainerVm();
        var drop = new DraggableResource { ResourceModel = model };

        Assert.Equal((ResourceType.VideoSource, "clip.mp4"), (model.ResourceType, model.Name));
        Assert.True(cell.ChangeResourceCommand.CanExecute(drop));
        cell.ChangeResourceCommand.Execute(drop);

        var play = Assert.Single(played);
        Assert.Same(((VideoResourceVm)cell.ResourceVm).UIModel, play);
        Assert.Equal(new Uri(video).AbsoluteUri, play.StreamingInfo.DEVICE_URI);
        // Upper-case MP3 still gives an audio source, and the file need not exist for the type to
        // be chosen.
        Assert.Equal(ResourceType.AudioSource, new MiniResourceHelper(resourceService).CreateResourceModel("song.MP3").ResourceType);
    }
}
