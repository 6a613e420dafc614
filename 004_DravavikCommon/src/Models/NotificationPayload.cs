/*
 * Wraps an item of any type with its notification type, and pairs a name with string data.
 */
namespace Dravavik.Common.Models
{
    public class NotificationPayload<T>
    {
        public T Item { get; set; }
        public NotificationType NotificationType { get; set; }
    }

    public class NotificationResponseData
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }
}
