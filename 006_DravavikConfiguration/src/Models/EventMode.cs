namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// This enum specifies the different types of EventMode.
    /// </summary>
    public enum EventMode
    {
        /// <summary>
        /// ONOFF is a state that stays until changed; PULSE is a brief event.
        /// </summary>
        ONOFF,
        PULSE,
    }
}
