using System.Xml;
using Dravavik.Common.Models;

namespace Dravavik.Common.Helpers;

public static class ModelExtensions
{
    /// <summary>
    /// The ids of the devices behind the given resources; resources without a device are left out.
    /// </summary>
    public static HashSet<Guid> ToDeviceIdSet(this IEnumerable<ResourceModel> resources)
    {
        return resources.Where(v => v.DeviceId != Guid.Empty).Select(v => v.DeviceId).ToHashSet();
    }

    /// <summary>
    /// The XML schema duration form, e.g. "PT10S" for ten seconds.
    /// </summary>
    public static string ToXmlString(this TimeSpan timeSpan)
    {
        return XmlConvert.ToString(timeSpan);
    }
}
