namespace Dravavik.Common.Models.Notifications
{
    /// <summary>
    /// The Type of a message on the notification socket.
    /// </summary>
    public enum NotificationStatus
    {
        SubscriptionInfo,
        Event
    }
}
