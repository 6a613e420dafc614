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
        Open = 1 << 8,
        StandbyOpen = 1 << 9,
        Closed = 1 << 10,
        Lost = 1 << 11,
        I2C = 1 << 12,
        Set = 1 << 13,
        Failure = 1 << 14,
        Warning = 1 << 15,
        ActionRequired = 1 << 16,
        Down = 1 << 17,
        Error = 1 << 18,
        // The Configuration module (006) uses these.
        Active = 1 << 19,
        Available = 1 << 20,
        NotAvailable = 1 << 21,
        Start = 1 << 22,
        Connected = 1 << 23,
        // Also used by 006; past 1 << 23 these take plain consecutive values (no bit flags).
        Stop,
        Running,
        Enabled,
        Exception,
        Disconnected,
        Activated,
        DeviceAuthorized,
        STATE_ERROR,
        STATE_BUSY,
        STATE_OFFLINE,
        STATE_NONE,
        ConnectedMaster,
        UnknownVersion
    }
}
