/*
 * Fixed string identifiers for the three entries of the profile menu.
 */
namespace Dravavik.Mini.Constants
{
    public class ProfileMenus
    {
        public const string About = "About";
        public const string UserSettings = "UserSettings";
        public const string Exit = "Exit";
    }
}
