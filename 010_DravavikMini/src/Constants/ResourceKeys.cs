/*
 * Resource key strings for the user settings and about content.
 */
namespace Dravavik.Mini.Constants
{
    public class ResourceKeys
    {
        public const string UserSettings = "client_settings";
        public const string About = "about_dravavik";
    }
}
