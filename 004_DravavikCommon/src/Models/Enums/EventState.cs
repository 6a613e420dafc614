namespace Dravavik.Common.Models.Enums
{
    /// <summary>
    /// Values are powers of two apart from None, so states can be combined with bitwise OR; 1
    /// &lt;&lt; 4 (16) is not used, and Syncing is 32, Ready 64.
    /// </summary>
    public enum EventState
    {
        None,
        /// <summary>
        /// Device is OFF
        /// </summary>
        Off = 1,
        /// <summary>
        /// Device is ON.
        /// </summary>
        On = 2,
        /// <summary>
        /// A device is down (disconnected from our system).
        /// </summary>
        Offline = 1 << 2,
        /// <summary>
        /// Reconnecting to a device that was previously in Offline state.
        /// </summary>
        Online = 1 << 3,
        /// <summary>
        /// The server is trying to synchronize all the data from newly connected nodes, data starting from last synchronization point or node's start point.
        /// </summary>
        Syncing = 1 << 5,
        /// <summary>
        /// Ready is 1 &lt;&lt; 6, which is 64.
        /// </summary>
        Ready = 1 << 6,
        KnownDevice = 1 << 7,
    }
}
