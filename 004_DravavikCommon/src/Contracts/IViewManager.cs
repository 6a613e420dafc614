/*
 * Coordinates detachable views: ReAttach and Detach take both the view and its container, and
 * IsDetached reports a view's state. Layout state is keyed by a data context object through
 * UpdateState and GetLayoutInfo, with SaveState, LoadState, ProcessState and MaterializeState
 * handling state objects, and OnLogin and OnLogout as session hooks.
 */
using Dravavik.Common.Persistence;

namespace Dravavik.Common.Contracts
{
    public interface IViewManager
    {
        void ReAttach(IDetachableView view, IViewContainer viewContainer);
        void Detach(IDetachableView view, IViewContainer viewContainer);

        void Detach(string region);

        bool IsDetached(IDetachableView view);
        void UpdateState(object dataContext, LayoutInfo layoutInfo);
        void SaveState();
        void LoadState();
        void OnLogin();
        void OnLogout();        
        LayoutInfo GetLayoutInfo(object dataContext);
        void ProcessState(object vmState, LayoutInfo layoutInfo);
        void MaterializeState(object dataContext, object state);
    }
}
