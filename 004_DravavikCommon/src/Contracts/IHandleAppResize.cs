/*
 * Receives a WinState value so the implementer can adapt to a window state change.
 */
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Contracts
{
    public interface IHandleAppResize
    {
        void SetWinState(WinState state);
    }
}
