/*
 * Host that executes or closes FloatingVmWrapper commands, takes a context string and signals when
 * it is disposed.
 */
using System;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts;

public interface IFloatingViewContainer
{
    event Action OnDispose;
    void ExecuteCommand(FloatingVmWrapper floatingVmWrapper);
    void CloseView(FloatingVmWrapper floatingVmWrapper);
    void SetContext(string context);
}
