/*
 * Header texts for regions. Each equals its own field name except Dravavik, which holds "Dravavik
 * Client".
 */
namespace Dravavik.Common
{
    public class RegionHeaders
    {
        public static string Monitoring = nameof(Monitoring);
        public static string Search = nameof(Search);
        public static string Dravavik = "Dravavik Client";
        public static string Configuration = nameof(Configuration);
        public static string Alarms = nameof(Alarms);
    }
}
