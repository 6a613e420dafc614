/*
 * A key, value and description entry, used as one item of event extra data.
 */
namespace Dravavik.Common.Models.Notifications
{
    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

}
