/*
 * Hosts views, attached by region name or by instance and detached by instance, and applies or
 * returns a LayoutInfo for its display.
 */
using Dravavik.Common.Persistence;

namespace Dravavik.Common.Contracts
{
    public interface IViewContainer
    {
        IViewManager ViewManager { get; set; }
        void Attach(string region);
        void Attach(IDetachableView view);
        void Detach(IDetachableView view);

        void AdjustDisplay(LayoutInfo layoutInfo);

        LayoutInfo GetLayoutInfo();
    }
}
