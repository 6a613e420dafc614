/*
 * Holds string keys, grouped by region for the home screen, the setup guide, the common and
 * advanced configuration menus, video and PTZ settings, and resources. Each value is exactly the
 * text of its field's name, so a key written as a literal elsewhere must match that spelling and
 * case. The class has no access modifier, so it is internal to its assembly.
 */
namespace Dravavik.Configuration.Helper
{
	class ConfigIconKeys
	{
		/// <summary>
		/// These are static fields, not const or readonly, so they cannot serve as switch case
		/// labels or attribute arguments, and an assignment anywhere in the assembly changes the
		/// value every later reader sees.
		/// </summary>
		public static string Home = "Home";

		#region SetupGuide

		public static string StartQuickConfiguration = "StartQuickConfiguration";

		#endregion

		#region CommonConfigurationMenu

		public static string Nvr = "Nvr";
		public static string RecordingFailover = "RecordingFailover";
		public static string CamerasAndDevices = "CamerasAndDevices";
		public static string ValnebexNetGateway = "ValnebexNetGateway";
		public static string IntegrationPartners = "IntegrationPartners";
		public static string EventsFramework = "EventsFramework";
		public static string Procedures = "Procedures";
		public static string NumericId = "NumericId";

		#endregion

		#region AdvancedConfigurationMenu
		public static string Monitors = "Monitors";
		public static string VaxResource = "VaxResource";
		public static string Rules = "Rules";
		public static string ExternalEvent = "ExternalEvent";
		public static string GroupsHierarchy = "GroupsHierarchy";
		public static string Alarms = "Alarms";
		public static string Authentication = "Authentication";
		public static string AuthorizationRules = "AuthorizationRules";
		public static string Users = "Users";
		public static string UserGroups = "UserGroups";
		public static string InternetGateway = "InternetGateway";
		public static string Licensing = "Licensing";
		public static string AppServerRedundancy = "AppServerRedundancy";
		public static string EventsDatabaseSettings = "EventsDatabaseSettings";
		public static string AccessList = "AccessList";
		public static string AutoArchive = "AutoArchive";
		public static string SoftwareUpdate = "SoftwareUpdate";
		public static string Backup = "Backup";
		public static string Restore = "Restore";
		public static string LogCollection = "LogCollection";
		public static string ConfigRelay = "ConfigRelay";
		public static string Setting = "Setting";
		public static string Streams = "Streams";
        public static string ChannelProps = "ChannelProps";
        public static string Recordings = "Recordings";
        
        #endregion

        #region VideoSetting
        public static string Picture = "Picture";
        public static string Mask = "Mask";
		public static string Config360 = "Config360";
		/// <summary>
		/// NavigateHomeIcon sits in the VideoSetting region and holds its own text, different from
		/// Home.
		/// </summary>
		public static string NavigateHomeIcon = "NavigateHomeIcon";
		#endregion

		#region PTZSetting
		public static string Tours = "Tours";

		#endregion

		#region "Resource"
		public static string Views = "Views";
		public static string WebPages = "WebPages";

		/// <summary>
		/// The video and audio channel keys carry the Config prefix, unlike Views and WebPages in
		/// the same region.
		/// </summary>
		public static string ConfigVideoChannels = "ConfigVideoChannels";
		public static string ConfigAudioChannels = "ConfigAudioChannels";

        public static string LPRSensor = "LPRSensor";
        public static string FacialRecognition = "FacialRecognition";

        #endregion
    }
}
