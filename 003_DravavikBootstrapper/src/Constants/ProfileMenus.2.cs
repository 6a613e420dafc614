/*
 * Groups three string constants whose values match their own member names.
 */
namespace Dravavik.Bootstrapper.Constants
{
    public class ProfileMenus
    {
        public const string About = "About";
        public const string UserSettings = "UserSettings";
        public const string LogOut = "LogOut";
    }
}
