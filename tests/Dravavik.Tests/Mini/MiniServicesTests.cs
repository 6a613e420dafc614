using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;
using Dravavik.Mini.Services;
using Dravavik.Monitoring.DravavikMini;
using Xunit;

namespace Dravavik.Tests.Mini;

[Collection(nameof(Directory.SetCurrentDirectory))]
public class MiniServicesTests
{
    [Fact]
    public void AnAddedMediaFilePlaysFromTheFileItself()
    {
        var video = Path.Combine(Directory.CreateTempSubdirectory("mini").FullName, "clip.mp4");
        File.WriteAllText(video, "");
        IResourceService resourceService = new MiniResourceService(null, null, null, new LoggerFactory(), null);

        var model = new MiniResourceHelper(resourceService).CreateResourceModel(video);

        Assert.Equal((ResourceType.VideoSource, "clip.mp4"), (model.ResourceType, model.Name));
        Assert.Contains(model, resourceService.ResourceStreamModels);
        var stream = Assert.Single(resourceService.GetLiveStreamingInfo(model.Id));
        Assert.Equal(new Uri(video).AbsoluteUri, stream.DEVICE_URI);
        Assert.Equal(ResourceType.AudioSource, new MiniResourceHelper(resourceService).CreateResourceModel("song.MP3").ResourceType);
    }

    [Fact]
    public void SavedSettingsAreReadBack()
    {
        var previous = Directory.GetCurrentDirectory();
        var work = Directory.CreateTempSubdirectory("mini-settings").FullName;
        try
        {
            Directory.SetCurrentDirectory(work);
            var saved = new MiniAppSettingsProvider();
            saved.LoadSettings();
            Assert.Null(saved.AppSettings);
            saved.AppSettings = new Dravavik.Mini.Helpers.AppSettings { KeepAspectRatio = true, ShowVideoInfoIcon = true };
            saved.SaveSettings();

            var loaded = new MiniAppSettingsProvider();
            loaded.LoadSettings();
            Assert.True(loaded.AppSettings.KeepAspectRatio && loaded.AppSettings.ShowVideoInfoIcon);
            Assert.False(loaded.AppSettings.ShowThumbnailImage);
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
    }
}
