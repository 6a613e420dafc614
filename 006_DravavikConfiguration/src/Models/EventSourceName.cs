/*
 * Event source kinds; Generic is 0 and is therefore the default.
 */
namespace Dravavik.Configuration.Models
{
    public enum EventSourceName
    {
        Generic,
        NativeCamera,
        VideoAnalyticsServer
    }
}
