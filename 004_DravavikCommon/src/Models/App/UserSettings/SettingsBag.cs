namespace Dravavik.Common.Models.App.UserSettings;

public class SettingsBag
{
}
