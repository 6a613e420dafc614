using System.Windows;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A window floating over a view: its content view model, size and place.
/// </summary>
public class FloatingVm : LocaleVm
{
    private object _content;
    public object Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    public double Width { get; set; } = double.NaN;
    public double Height { get; set; } = double.NaN;

    /// <summary>
    /// Toasts sit at the bottom right of the container.
    /// </summary>
    public bool IsToast { get; set; }

    public DockType Dock { get; set; } = DockType.Center;

    /// <summary>
    /// Closes the window (the 006 map editor's note editor sets it).
    /// </summary>
    public System.Windows.Input.ICommand CancelCommand { get; set; }
}
