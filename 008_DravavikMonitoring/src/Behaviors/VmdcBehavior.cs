/*
 * Declares an attached boolean flag, false unless set, that property inheritance carries from an
 * element to its descendants, so everything inside a marked container reports being in scope.
 */
using System.Windows;

namespace Dravavik.Monitoring.Behaviors;

public static class VmdcBehavior
{
    public static readonly DependencyProperty InVmdcScopeProperty = DependencyProperty.RegisterAttached(
        "InVmdcScope",
        typeof(bool),
        typeof(VmdcBehavior),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static bool GetInVmdcScope(DependencyObject obj) => (bool)obj.GetValue(InVmdcScopeProperty);

    public static void SetInVmdcScope(DependencyObject obj, bool value) => obj.SetValue(InVmdcScopeProperty, value);
}
