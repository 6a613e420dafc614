using System.Windows;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Services;

/// <summary>
/// Hands floating windows (toasts, pop-out players) to the floating view container of the view
/// that set one, else to the main window's. A container that is disposed is let go.
/// </summary>
public class FloatingViewService : IFloatingViewService
{
    private IFloatingViewContainer _container;

    private IFloatingViewContainer Container => _container ?? Application.Current?.MainWindow as IFloatingViewContainer;

    public void SetContainer(IFloatingViewContainer floatingViewContainer)
    {
        if (_container != null)
        {
            _container.OnDispose -= Container_OnDispose;
        }

        _container = floatingViewContainer;
        if (_container != null)
        {
            _container.OnDispose += Container_OnDispose;
        }
    }

    public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper) => Container?.ExecuteCommand(floatingVmWrapper);

    public void CloseView(FloatingVmWrapper floatingVmWrapper) => Container?.CloseView(floatingVmWrapper);

    public void SetContext(string context) => Container?.SetContext(context);

    private void Container_OnDispose() => SetContainer(null);
}
