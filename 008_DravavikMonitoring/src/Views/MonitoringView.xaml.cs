using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Ioc;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Persistence;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Controls.PlayerControl;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.ViewModels;

namespace Dravavik.Monitoring.Views;

/// <summary>
/// A monitoring window's content: one tab per TabContentVm of its MonitoringVm's TabVm, each shown
/// in a TabContentView, over the floating views. The same view is placed in the main region and in
/// detached windows. As a view container it gives a tab view up to a window of its own (the
/// detach command) and takes one in (Attach); its layout is its window's.
/// </summary>
public partial class MonitoringView : IInjectableView, IDetachableView, IResizableScreen, IPlayerVisibilityController, IFloatingViewContainer, IModuleView, IViewContainer
{
    private TabVm _tabVm;
    private INotifyCollectionChanged _items;

    public bool IsStartup { get; set; }
    public string Title => Tag?.ToString();
    public Guid UniqueId { get; } = Guid.NewGuid();
    public int ViewOrder { get; set; } = 1;
    public bool CanDetach => true;
    public ResizableStateChain ResizableStateChain { get; set; }
    public IViewManager ViewManager { get; set; }

    public event Action OnDispose;

    public MonitoringView()
    {
        InitializeComponent();
        Name = Modules.MonitoringModule;
        // The shell's full-screen states: Normal, FullScreen, then FullScreenResizing; a state outside the
        // chain goes to the first link's next, Normal.
        ResizableStateChain = ResizableStateChain.Create(WinState.FullScreenResizing).Next(WinState.Normal).Next(WinState.FullScreen).Finish();
        DataContextChanged += (_, _) => SyncTabs();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is MonitoringVm old)
                old.PropertyChanged -= MonitoringVm_PropertyChanged;
            if (e.NewValue is MonitoringVm vm)
                vm.PropertyChanged += MonitoringVm_PropertyChanged;
        };
        Loaded += (_, _) => NotifyMonitorId();
        this.NotifyActiveModuleWhenVisible();
    }

    /// <summary>
    /// The window's monitoring state is loaded once, when the view first appears.
    /// </summary>
    private void MonitoringView_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= MonitoringView_Loaded;
        (DataContext as MonitoringVm)?.LoadStateCommand.Execute(null);
    }

    private void MonitoringVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MonitoringVm.MonitorId))
            Dispatcher.Invoke(NotifyMonitorId);
    }

    /// <summary>
    /// Tells the window that hosts this view its monitor number, so it answers the keypad's commands
    /// for that number and shows it.
    /// </summary>
    private void NotifyMonitorId()
    {
        if (DataContext is MonitoringVm vm)
            AppCommands.MonitorIdNotifyCommand.Execute(vm.MonitorId, this);
    }

    /// <summary>
    /// Puts a tab view detached from another window into this window's strip.
    /// </summary>
    public void Attach(IDetachableView view)
    {
        var item = FindTab(view.DataContext);
        if (item == null)
        {
            item = new TabItem { DataContext = view.DataContext };
            item.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(TabContentVm.Header)));
            tabCtrl.Items.Add(item);
        }
        item.Content = view;
    }

    /// <summary>
    /// Keeps one TabItem per tab view model, following the TabVm's Items as they change or are
    /// replaced (at login and logout).
    /// </summary>
    private void SyncTabs()
    {
        var tabVm = (DataContext as MonitoringVm)?.TabVm;
        if (_tabVm != tabVm)
        {
            if (_tabVm != null)
                _tabVm.PropertyChanged -= TabVm_PropertyChanged;
            _tabVm = tabVm;
            if (_tabVm != null)
                _tabVm.PropertyChanged += TabVm_PropertyChanged;
        }
        if (_items != null)
            _items.CollectionChanged -= Items_CollectionChanged;
        _items = tabVm?.Items;
        if (_items != null)
            _items.CollectionChanged += Items_CollectionChanged;
        Items_CollectionChanged(null, null);
    }

    private void TabVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TabVm.Items))
            Dispatcher.Invoke(SyncTabs);
    }

    private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        var items = (DataContext as MonitoringVm)?.TabVm?.Items?.ToList() ?? [];
        tabCtrl.Items.Cast<TabItem>().Where(t => !items.Contains(t.DataContext)).ToList().ForEach(t =>
        {
            (t.Content as IDisposable)?.Dispose();
            // A detached tab's view goes on in another window's tab.
            t.Content = null;
            tabCtrl.Items.Remove(t);
        });
        foreach (var vm in items.Where(v => FindTab(v) == null))
        {
            var view = ContainerLocator.Container.Resolve<TabContentView>();
            view.DataContext = vm;
            Attach(view);
        }
    }

    public void Attach(string region)
    {
    }

    /// <summary>
    /// Nothing to do: the detach command removes the tab's view model first, and Items_CollectionChanged
    /// has already taken its TabItem, and the view out of it, from the strip.
    /// </summary>
    public void Detach(IDetachableView view)
    {
    }

    public void AdjustDisplay(LayoutInfo layoutInfo)
    {
    }

    public LayoutInfo GetLayoutInfo() => (Window.GetWindow(this) as IViewContainer)?.GetLayoutInfo();

    private TabItem FindTab(object dataContext) =>
        tabCtrl.Items.Cast<TabItem>().FirstOrDefault(t => t.DataContext == dataContext);

    public void ShowPlayers()
    {
        tabCtrl.FindVisualChildren<VideoControl>().ToList().ForEach(v => v.ShowPlayers());
    }

    public void HidePlayers()
    {
        tabCtrl.FindVisualChildren<VideoControl>().ToList().ForEach(v => v.HidePlayers());
    }

    public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper)
    {
        if (floatingVmWrapper is null)
            return;
        if (Dispatcher.CheckAccess())
            FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
        else
            Dispatcher.BeginInvoke(() => FloatingViewContainer.ExecuteCommand(floatingVmWrapper));
    }

    public void CloseView(FloatingVmWrapper floatingVmWrapper)
    {
        FloatingViewContainer.CloseView(floatingVmWrapper);
    }

    public void SetContext(string context)
    {
        FloatingViewContainer.SetContext(context);
    }
}
