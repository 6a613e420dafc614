using System.Xml;

namespace Dravavik.Common.Helpers;

public static class IsoTimeExtensions
{
    /// <summary>
    /// Reads an ISO 8601 duration such as "PT1H30M" (the form ToXmlString writes).
    /// </summary>
    public static TimeSpan ConvertToTimeSpanFromIsoTime(this string isoTime)
    {
        return XmlConvert.ToTimeSpan(isoTime);
    }
}
