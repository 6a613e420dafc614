/*
 * Chooses whether times use the local, server or a custom time zone.
 */
namespace Dravavik.Bootstrapper.ViewModels.UserSettings;

public enum TimeZoneType
{
	Local = 0,
	Server = 1,
	Custom = 2,
}
