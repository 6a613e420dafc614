/*
 * String identifiers for the profile menu's About, settings and logout entries.
 */
namespace Dravavik.Bootstrapper.Constants;

public class ProfileMenus
{
	public const string About = "About";
	public const string UserSettings = "UserSettings";
	public const string LogOut = "LogOut";
}
