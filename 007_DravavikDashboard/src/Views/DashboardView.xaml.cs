/*
 * WPF control for the dashboard. It uses the module name as its element name, has view order 5 and
 * can be detached. Its resize chain runs from detached to maximized.
 */
using System.Windows.Controls;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Commands;

namespace Dravavik.Dashboard.Views;

/// <summary>
/// Interaction logic for DashboardView.xaml
/// </summary>
public partial class DashboardView : UserControl, IInjectableView, IDetachableView, IResizableScreen, IModuleView
{
    public DashboardView()
    {
        InitializeComponent();
        Name = ModuleNames.DashboardModule;
        LoadSupportedStates();
        this.NotifyActiveModuleWhenVisible();
    }
    public int ViewOrder { get; set; } = 5;
    public bool IsStartup { get; set; }
    public Guid UniqueId { get; private set; }
    public string Title => Tag?.ToString();
    public ResizableStateChain ResizableStateChain { get; set; }
    public bool CanDetach { get; private set; } = true;
    private void LoadSupportedStates()
    {
        // Lists the window states the view supports, in order: detached, then maximized.
        ResizableStateChain = ResizableStateChain.Create(WinState.Detached)
            .Next(WinState.Maximized)
            .Finish();
    }

    /// <summary>
    /// These explicit implementations expose the control's own DataContext and IsVisible through
    /// the interfaces.
    /// </summary>
    object IDetachableView.DataContext => DataContext;

    bool IResizableScreen.IsVisible => IsVisible;
}
