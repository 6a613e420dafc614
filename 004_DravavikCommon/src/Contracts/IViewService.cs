/*
 * Shows a view by region or as a detachable view, with an optional manager and layout that default
 * to null, and closes.
 */
using Dravavik.Common.Persistence;

namespace Dravavik.Common.Contracts
{
    public interface IViewService
    {
        void Show(string region);
        void Show(IDetachableView view, IViewManager viewManager = null, LayoutInfo layoutInfo = null);
        void Close();
    }
}
