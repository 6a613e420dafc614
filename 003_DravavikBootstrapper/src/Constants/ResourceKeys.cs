/*
 * String constants used as keys or text for the settings screens, such as section names, and the
 * title and question of the unsaved-changes prompt. Consumers compare these values as plain
 * strings.
 */
namespace Dravavik.Bootstrapper.Constants;

public class ResourceKeys
{
	public const string FullScreen = "Full Screen";
	public const string UserSettings = "client_settings";
	public const string About = "about_dravavik";
	public const string Visual = "visual";
	public const string Monitors = "monitors";
	public const string Language = "language";
	public const string DateAndTime = "date_and_time";
	public const string UserPassword = "user_password";
	public const string KeyPad = "key_pad";
	public const string AutoLogin = "auto_login";
	public const string AppServerList = "appserver_list";
	public const string AlarmSettings = "settings_alarm";
	public const string SnapshotSettings = "snapshot_settings";
	public const string DashboardSettings = "dash-notification";
	public const string Save = "Full Screen";
	public const string Cancel = "User Settings";
	public const string Networking = "networking";
	/// <summary>
	/// These two values are literal sentences, not lowercase identifiers like the keys above.
	/// </summary>
	public const string UnsavedChanges = "Unsaved changes";
	public const string UnsavedChangesContent = "Would you like to save changes you made in the screen ?";
}
