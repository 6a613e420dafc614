/*
 * Kinds of event-generating source; Generic is 0 and so the default.
 */
namespace Dravavik.Common.Models.Enums
{
    public enum EventGeneratorSourceName
    {
        Generic,
        NativeCamera,
        VideoAnalyticsServer,
    }
}
