/*
 * Holds a WebSocket close code and window-state values.
 */
namespace Dravavik.Common.Helpers
{
    public enum WSErrorCode : ushort
    {
        /// <summary>
        /// 1000 is the WebSocket normal-closure code; close codes are 16-bit, which fits ushort.
        /// </summary>
        Close = 1000
    }

    public enum WinState
    {
        Maximized = 0,
        FullScreen = 1,
        Normal = 2,
        Unknown = 3,
        Minimized = 4,
        Detached = 5,
        /// <summary>
        /// Numbering continues from Detached = 5: InTransition is 6 and AppPage is 10.
        /// </summary>
        InTransition,
        Min,
        None,
        FullScreenResizing,
        AppPage
    }
}
