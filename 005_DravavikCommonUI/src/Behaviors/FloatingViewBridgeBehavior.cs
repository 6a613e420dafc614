using System.Windows;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Common.UI.Behaviors;

/// <summary>
/// Carries a view's floating view service to its view model: views that host floating windows
/// (MapControl, VmdcCellControl) add themselves as owners of the property and bind it one way to
/// the view model's IFloatingViewService.
/// </summary>
public static class FloatingViewBridgeBehavior
{
    public static readonly DependencyProperty IFloatingViewServiceProperty = DependencyProperty.RegisterAttached(
        "IFloatingViewService", typeof(IFloatingViewService), typeof(FloatingViewBridgeBehavior), new PropertyMetadata(null));

    public static IFloatingViewService GetIFloatingViewService(DependencyObject element) => (IFloatingViewService)element.GetValue(IFloatingViewServiceProperty);

    public static void SetIFloatingViewService(DependencyObject element, IFloatingViewService value) => element.SetValue(IFloatingViewServiceProperty, value);
}
