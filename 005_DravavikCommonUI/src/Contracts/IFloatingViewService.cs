/*
 * Offers the same execute, close and context calls as the container contract, plus SetContainer to
 * attach an IFloatingViewContainer.
 */
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts;

public interface IFloatingViewService
{
    void ExecuteCommand(FloatingVmWrapper floatingVmWrapper);
    void CloseView(FloatingVmWrapper floatingVmWrapper);
    void SetContext(string context);

    void SetContainer(IFloatingViewContainer floatingViewContainer);
}
