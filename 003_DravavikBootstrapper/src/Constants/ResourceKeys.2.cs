/*
 * String constants used as lookup keys: mostly lowercase identifiers for the user settings tabs,
 * plus readable phrases such as a full-screen label and the unsaved-changes prompt text.
 */
namespace Dravavik.Bootstrapper.Constants
{
    public class ResourceKeys
    {
        #region Common for Setting tabs

        public const string FullScreen = "Full Screen";

        #endregion
        #region user settings

        /// <summary>
        /// Member names and values differ, so match on the value; for example UserSettings holds
        /// client_settings and About holds about_dravavik.
        /// </summary>
        public const string UserSettings = "client_settings";
        public const string About = "about_dravavik";
        public const string Visual = "visual";
        public const string Monitors = "monitors";
        public const string Language = "language";
        public const string DateAndTime = "date_and_time";
        public const string UserPassword = "user_password";
        public const string KeyPad = "key_pad";
        public const string AutoLogin = "auto_login";
        public const string AlarmSettings = "settings_alarm";
        public const string SnapshotSettings = "snapshot_settings";
        public const string DashboardSettings = "dash-notification";
        public const string Save = "Full Screen";
        public const string Cancel = "User Settings";
        public const string Networking = "networking";
        
        /// <summary>
        /// These two hold display text, a title and a question, rather than identifiers.
        /// </summary>
        public const string UnsavedChanges = "Unsaved changes";
        
        public const string UnsavedChangesContent = "Would you like to save changes you made in the screen ?";

        #endregion
    }
}
