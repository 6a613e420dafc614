using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// One active (or just cleared) warning or error of a source, keyed by EventSourceKey.
    /// </summary>
    public class NotificationModel
    {
        public Guid? Id { get; set; }
        public string EventSourceKey { get; set; }
        public ResourceCategory ResourceCategory { get; set; }
        public SystemEvent SystemEvent { get; set; }
        public WarningType WarningType { get; set; }
    }

    /// <summary>
    /// The notification that changed, and a function that lists all active ones of its category.
    /// </summary>
    public class NotificationPayload
    {
        public NotificationModel NotificationModel { get; set; }
        public Func<List<NotificationModel>> NotificationModelList { get; set; }
    }
}
