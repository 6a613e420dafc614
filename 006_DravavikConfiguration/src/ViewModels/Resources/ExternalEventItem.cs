namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// A resource item whose event is an external event, identified by its ListenerText.
    /// </summary>
    public class ExternalEventItem : ResourceItem
    {
    }
}
