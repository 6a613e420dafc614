using System.Windows;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.Behaviors;

/// <summary>
/// Hands a module's logger down its visual tree: set on a module's view (also when it is shown in
/// a window of its own), every element below inherits it.
/// </summary>
public static class ModuleLoggerBehavior
{
    public static readonly DependencyProperty ModuleLoggerProperty = DependencyProperty.RegisterAttached(
        "ModuleLogger", typeof(ISystemLogger), typeof(ModuleLoggerBehavior),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetModuleLogger(DependencyObject element, ISystemLogger logger) => element.SetValue(ModuleLoggerProperty, logger);
}
