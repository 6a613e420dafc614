using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Common.Persistence;

namespace Dravavik.Common.UI.Controls;

/// <summary>
/// The tab control of the module views; TabControlRegionAdapter places the module views in it.
/// As a view container it gives a tab up to a window of its own (Detach) and takes it back in its
/// ViewOrder place (Attach); its layout is its window's.
/// </summary>
public class DetachableTabControl : TabControl, IViewContainer
{
    public IViewManager ViewManager { get; set; }

    public void Attach(string region)
    {
    }

    public void Attach(IDetachableView view)
    {
        if (Items.Contains(view))
        {
            return;
        }

        var index = Items.OfType<IDetachableView>().TakeWhile(v => v.ViewOrder <= view.ViewOrder).Count();
        Items.Insert(index, view);
        SelectedItem = view;
    }

    public void Detach(IDetachableView view) => Items.Remove(view);

    public void AdjustDisplay(LayoutInfo layoutInfo)
    {
    }

    public LayoutInfo GetLayoutInfo() => (Window.GetWindow(this) as IViewContainer)?.GetLayoutInfo();
}
