/*
 * One MiniAppSettingsProvider saves settings in a fresh temporary working directory, and a second
 * instance reads them back, so the settings are expected relative to the current directory. Before
 * anything is saved, LoadSettings leaves AppSettings null. A flag never set, such as
 * ShowThumbnailImage, comes back false.
 */
using Dravavik.Mini.Services;
using Xunit;

namespace Dravavik.Tests.Mini;

[Collection(nameof(Directory.SetCurrentDirectory))]
public class MiniServicesTests
{
    [Fact]
    public void SavedSettingsAreReadBack()
    {
        var previous = Directory.GetCurrentDirectory();
        var work = Directory.CreateTempSubdirectory("mini-settings").FullName;
        try
        {
            // Setting the working directory is process-wide, so it is restored in finally even
            // when an assertion fails.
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
