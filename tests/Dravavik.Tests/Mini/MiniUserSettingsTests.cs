using Dravavik.Mini.Services;
using Xunit;

namespace Dravavik.Tests.Mini;

/// <summary>
/// The player's user settings service publishes each save, as the client settings dialog
/// (UserSettingVm, which builds a WPF margin and so can't run here) saves them.
/// </summary>
public class MiniUserSettingsTests
{
    [Fact]
    public void ASavedSettingReachesTheSubscribersOfTheUserSettings()
    {
        var userSettings = new MiniUserSettingsService();
        // The service publishes one object and changes it in place, so each value is read as it
        // arrives.
        var published = new List<bool>();
        using var subscription = userSettings.UserSettingsStream.Subscribe(v => published.Add(v.LocalSettings.ShowVideoInfoIcon));

        userSettings.UserSettings.LocalSettings.ShowVideoInfoIcon = true;
        Assert.Equal([false], published);
        userSettings.SaveUserSettings();

        Assert.Equal([false, true], published);
    }
}
