using System;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Handed to a floating view container to show a FloatingVm; disposing it tells the owner that
/// the window is gone.
/// </summary>
public class FloatingVmWrapper : IDisposable
{
    public FloatingVmWrapper(FloatingVm floatingVm)
    {
        FloatingVm = floatingVm;
    }

    public FloatingVm FloatingVm { get; }

    public bool IsModal { get; set; }

    public event Action<FloatingVmWrapper> OnDispose;

    public void Dispose()
    {
        OnDispose?.Invoke(this);
    }
}
