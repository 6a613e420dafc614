namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// This enum specifies the different types of IP.
    /// </summary>
    public enum IPType
    {
        /// <summary>
        /// Default is 0, so an unset value means the non-static address mode.
        /// </summary>
        Default,
        Static,
    }
}
