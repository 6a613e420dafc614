/*
 * Names an audit client together with its device type and subtype as strings.
 */
namespace Dravavik.Common.Models.Search
{
    public class AuditClient
    {
        public string AuditDeviceSubType { get; set; }
        public string AuditDeviceType { get; set; }
        public string Name { get; set; }
    }
}
