/*
 * Names a site and the doors it targets. The time zone variant adds a mode, an override type and
 * minutes given as text.
 */
namespace Dravavik.Common.Models.VAX
{
    public class VaxDoorRequest
    {
        public string SiteId { get; set; }
        public string[] DoorIds { get; set; }
    }

    public class VaxDoorTimeZoneRequest : VaxDoorRequest
    {
        public int TimeZoneMode { get; set; }
        public int OverrideType { get; set; }
        public string Minutes { get; set; }
    }
}
