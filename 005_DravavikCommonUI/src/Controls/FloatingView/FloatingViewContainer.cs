using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Controls.FloatingView;

/// <summary>
/// Shows floating windows (toasts, pop-out players, map notes) over the view that holds it. Each
/// window shows its FloatingVm's content with a close button; closing it disposes the wrapper,
/// which tells the owner. While a modal window is open, clicks on the view beneath are blocked.
/// </summary>
public class FloatingViewContainer : Grid, IFloatingViewContainer, IDisposable
{
    private readonly Dictionary<FloatingVm, (FloatingVmWrapper Wrapper, FrameworkElement View)> _views = new();

    public FloatingViewContainer()
    {
        Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/Dravavik.Common.UI;component/src/Controls/FloatingView/FloatingTemplates.xaml")
        });
    }

    public event Action OnDispose;

    /// <summary>
    /// The context (for example the module) this container shows windows for.
    /// </summary>
    public string Context { get; private set; }

    public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper)
    {
        var floatingVm = floatingVmWrapper?.FloatingVm;
        if (floatingVm == null || _views.ContainsKey(floatingVm))
        {
            return;
        }

        var view = CreateView(floatingVmWrapper);
        _views[floatingVm] = (floatingVmWrapper, view);
        Children.Add(view);
        UpdateModalState();
    }

    public void CloseView(FloatingVmWrapper floatingVmWrapper)
    {
        var floatingVm = floatingVmWrapper?.FloatingVm;
        if (floatingVm == null || !_views.Remove(floatingVm, out var entry))
        {
            return;
        }

        Children.Remove(entry.View);
        UpdateModalState();
        entry.Wrapper.Dispose();
    }

    public void SetContext(string context) => Context = context;

    public void Dispose()
    {
        foreach (var entry in _views.Values.ToList())
        {
            CloseView(entry.Wrapper);
        }
        OnDispose?.Invoke();
    }

    private FrameworkElement CreateView(FloatingVmWrapper wrapper)
    {
        var floatingVm = wrapper.FloatingVm;
        var close = new Button { Content = "✕", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(6, 0, 6, 0) };
        close.Click += (_, _) => CloseView(wrapper);

        var panel = new DockPanel();
        DockPanel.SetDock(close, Dock.Top);
        panel.Children.Add(close);
        panel.Children.Add(new ContentPresenter { Content = floatingVm.Content });

        var (horizontal, vertical) = floatingVm.IsToast
            ? (HorizontalAlignment.Right, VerticalAlignment.Bottom)
            : GetAlignment(floatingVm.Dock);
        return new Border
        {
            Child = panel,
            DataContext = floatingVm,
            Width = floatingVm.Width,
            Height = floatingVm.Height,
            HorizontalAlignment = horizontal,
            VerticalAlignment = vertical,
            Margin = new Thickness(8),
            Background = SystemColors.ControlBrush,
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1)
        };
    }

    private void UpdateModalState()
    {
        Background = _views.Values.Any(v => v.Wrapper.IsModal) ? Brushes.Transparent : null;
    }

    private static (HorizontalAlignment, VerticalAlignment) GetAlignment(DockType dock) => dock switch
    {
        DockType.TopLeft => (HorizontalAlignment.Left, VerticalAlignment.Top),
        DockType.TopCenter => (HorizontalAlignment.Center, VerticalAlignment.Top),
        DockType.TopRight => (HorizontalAlignment.Right, VerticalAlignment.Top),
        DockType.MiddleLeft => (HorizontalAlignment.Left, VerticalAlignment.Center),
        DockType.MiddleRight => (HorizontalAlignment.Right, VerticalAlignment.Center),
        DockType.BottomLeft => (HorizontalAlignment.Left, VerticalAlignment.Bottom),
        DockType.BottomCenter => (HorizontalAlignment.Center, VerticalAlignment.Bottom),
        DockType.BottomRight => (HorizontalAlignment.Right, VerticalAlignment.Bottom),
        _ => (HorizontalAlignment.Center, VerticalAlignment.Center)
    };
}
