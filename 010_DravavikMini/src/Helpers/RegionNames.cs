/*
 * Holds the region name string "MainView" as a static field.
 */
namespace Dravavik.Mini.Helpers
{
    public class RegionNames
    {
        public static string MainView = "MainView";
    }
}
