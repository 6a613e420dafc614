/*
 * Gives a screen a settable ResizableStateChain and a read-only visibility flag.
 */
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Contracts
{
    public interface IResizableScreen
    {
        ResizableStateChain ResizableStateChain { get; set; }
        bool IsVisible { get; }
    }
}
