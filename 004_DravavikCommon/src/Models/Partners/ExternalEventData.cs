namespace Dravavik.Common.Models.Partners
{
    /// <summary>
    /// The payload of an external event listener notification.
    /// </summary>
    public class ExternalEventData
    {
        public ExternalEventListener Data { get; set; }
    }
}
