/*
 * Event signalling modes; ONOFF is 0 and therefore the default value.
 */
namespace Dravavik.Common.Models.Enums
{
    public enum EventMode
    {
        ONOFF,
        PULSE
    }
}
