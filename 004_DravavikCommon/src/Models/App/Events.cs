using Prism.Events;

namespace Dravavik.Common.Models.App
{
    /// <summary>
    /// Event triggered when user has requested to log out, use this event to do work before 
    /// logging you out of the app
    /// </summary>
    public class PreLogoutEvent : PubSubEvent{}

    /// <summary>
    /// Event to display a popup or overlay
    /// </summary>
    public class OverlayEvent : PubSubEvent<OverlayEventContext>{}

    /// <summary>
    /// Payload for OverlayEvent; subscribers get the flag together with an untyped context object.
    /// </summary>
    public class OverlayEventContext
    {
        public object Context { get; set; }
        public bool State { get; set; }
    }

    /// <summary>
    /// Event to change some vax Settings, like if it is visible or enable and the url
    /// </summary>
    public class VaxConfigEvent : PubSubEvent<VaxConfigContext> {}

    /// <summary>
    /// Payload for VaxConfigEvent; one publish carries all three values together.
    /// </summary>
    public class VaxConfigContext
    {
        public bool IsEnabled { get; set; }
        public bool IsVisible { get; set; }
        public string Url { get; set; }

    }

}
