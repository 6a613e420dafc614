/*
 * Hosts one detached view (or a Prism region) in its own window, keeps the view's saved layout in
 * step with where the window sits, and switches the window between the Maximized, FullScreen and
 * Overlay display modes. LocationChanged and SizeChanged events are filtered, sampled once a
 * second and marshalled to the dispatcher, where UpdateLayoutInfo rebuilds a LayoutInfo and hands
 * it to ViewManager. The resize button, the Enter key and PLC FullScreenCommands for this window's
 * monitor id all go through SetWinState. SetWinState configures the window chrome, stores the
 * prior WindowState, then stores the new WinState in the layout and raises WinStateChanged. The Rx
 * subscriptions live until the window is closed.
 */
namespace Dravavik.Bootstrapper.Views
{
    using Controls;
    using Prism.Regions;
    using System;
    using System.Diagnostics;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Common.Contracts;
    using Common.Helpers;
    using Common.Models.App;
    using Common.Persistence;
    using Common.Services;
    using Common.Services.Helpers;
    using Common.UI.ViewModels;
    using ViewModels;
    using MahApps.Metro.Controls;
    using System.Windows.Media;
    using System.Linq;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using Common.UI.Behaviors;
    using Common.UI.Controls.Dialog;
    using Prism.Events;
    using ComponentModel;
    using Common.Models.PLC.Commands;

    public partial class DetachedView : MetroWindow, IViewContainer, IDisposable, INotifyAppResize, IHandleAppResize
    {
        /// <summary>
        /// Supplies the native window handle that Screen.FromHandle needs to find the monitor.
        /// </summary>
        private readonly WindowInteropHelper _windowInteropHelper;
        /// <summary>
        /// Set only by Attach(IDetachableView). When a region is attached it stays null, so
        /// Resize_Click and PLC commands do nothing.
        /// </summary>
        private IResizableScreen _resizableScreen;
        private IObservable<System.Reactive.EventPattern<System.EventArgs>> _locationUpdates;
        private IObservable<System.Reactive.EventPattern<SizeChangedEventArgs>> _resizeUpdates;
        private IPLCCommandSource _plcCommandSource;
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new System.Reactive.Disposables.CompositeDisposable();
        /// <summary>
        /// Set by MonitorIdNotify_Executed and matched against FullScreenCommand.MonitorNumber.
        /// Until a notification arrives it is 0, so a command for monitor 0 matches such a window.
        /// </summary>
        private int _monitorId = 0;
        public IViewManager ViewManager { get; set; }

        /// <summary>
        /// True while in FullScreen or Overlay. It stops layout updates, so full-screen geometry
        /// never overwrites the normal geometry held in _layoutInfo.
        /// </summary>
        private bool _isFullScreenRendered;

        /// <summary>
        /// Last saved layout. SetWinState(Maximized) reads its position and size to restore the
        /// window after full screen.
        /// </summary>
        private LayoutInfo _layoutInfo;

        /// <summary>
        /// WindowState captured on entering FullScreen. The Maximized branch restores it and then
        /// clears it.
        /// </summary>
        private WindowState? _prevState;

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Set once the Closing event fires, so that Dispose does not call Close a second time.
        /// </summary>
        private bool _isClosing; 
         

        public event EventHandler WinStateChanged;

        /// <summary>
        /// Adds this type as an owner of ShellWindow's dependency properties, so the same
        /// properties, with their metadata, can be set and bound on this window.
        /// </summary>
        static DetachedView()
        {
            ShellWindow.ShowHeaderProperty.AddOwner(typeof(DetachedView));
            ShellWindow.WinStateProperty.AddOwner(typeof(DetachedView));
            ShellWindow.NextStateProperty.AddOwner(typeof(DetachedView));
            ShellWindow.ShowMaxResizeButtonProperty.AddOwner(typeof(DetachedView));
        }

        public DetachedView(IPLCCommandSource plcCommandSource, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _plcCommandSource = plcCommandSource; 
            _windowInteropHelper = new WindowInteropHelper(this);
            // Starts in Maximized, so a later SetWinState(Maximized) returns at once without
            // changing anything.
            WinState = WinState.Maximized;
            _eventAggregator = eventAggregator;
            Closing += DetachedView_Closing;
            Loaded += DetachedView_Loaded;
            // Disposing the composite removes the LocationChanged and SizeChanged handlers and
            // ends the PLC command subscription.
            Closed += (s, e) => _subscriptions.Dispose();

            // Sample forwards only the latest event in each one-second window. For example, a drag
            // that raises 50 LocationChanged events in one second leads to a single layout update.
            _locationUpdates = Observable.FromEventPattern<EventHandler, EventArgs>(
                h => LocationChanged += h,
                h => LocationChanged -= h)
                    .Where(_ => ViewManager != null && _isFullScreenRendered == false)
                    .Sample(TimeSpan.FromSeconds(1));

            // Sample emits on a timer thread, so the update is posted back to the UI thread before
            // window properties are read.
            _subscriptions.Add(_locationUpdates.Subscribe(h => Dispatcher.BeginInvoke((Action)(() => UpdateLayoutInfo()))));

            _resizeUpdates = Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                h => SizeChanged += h,
                h => SizeChanged -= h)
                    .Where(_ => ViewManager != null && _isFullScreenRendered == false)
                    .Sample(TimeSpan.FromSeconds(1));

            _subscriptions.Add(_resizeUpdates.Subscribe(h => Dispatcher.BeginInvoke((Action)(() => UpdateLayoutInfo()))));

            // ObserveOnDispatcher at Render priority makes HandlePlcCommand run on the dispatcher
            // of the constructing (UI) thread.
            _subscriptions.Add(_plcCommandSource.GetCommandStream<FullScreenCommand>().ObserveOnDispatcher(System.Windows.Threading.DispatcherPriority.Render).Subscribe(HandlePlcCommand));
        }

        private void HandlePlcCommand(FullScreenCommand b)
        {
            // Every window receives every command. Only the window whose monitor id matches
            // reacts.
            if (_monitorId == b.MonitorNumber)
            {
                // Reuses the resize button's logic with no event args, stepping to the next state
                // in the chain.
                Resize_Click(this, null);
            }
        }

        private void DetachedView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewManager != null) 
                UpdateLayoutInfo();
            // display a red title bar to signify when user has DebugMode enabled.
            if (AppConfigService.DebugModeEnabled)
            {
                this.WindowTitleBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                this.NonActiveWindowTitleBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                this.Title += " (Debug Mode)";
            }
            // Tags the window's UI context with its hash code. diagCtrl_VisibilityChanged
            // publishes the same value, so listeners can match overlay events to this window.
            this.SetValue(UIContextBehavior.UiContextProperty, GetHashCode());
        }

        public LayoutInfo GetLayoutInfo()
        {
            // The layout is looked up by the DataContext of the hosted content. The method returns
            // null when no ViewManager is set.
            return ViewManager?.GetLayoutInfo(((FrameworkElement)content.Content)?.DataContext); 
        }

        private void UpdateLayoutInfo()
        {
            if (_isFullScreenRendered)
            {
                return;
            }

            // Screen.FromHandle picks the monitor that holds the largest part of the window.
            var screen = System.Windows.Forms.Screen.FromHandle(_windowInteropHelper.Handle);

            // IsMaximized records the WPF WindowState, while WinState records the application's
            // own display mode. Both are saved.
            _layoutInfo = new LayoutInfo
            {
                DeviceName = screen.DeviceName,
                IsMaximized = WindowState == WindowState.Maximized,
                Screen = new Point(Left, Top),
                Height = Height,
                Width = Width,
                WinState = WinState
            };

            ViewManager.UpdateState(((FrameworkElement)content.Content)?.DataContext, _layoutInfo);
        }

        private void UpdateWinStateInfo()
        {
            // Changes only the mode on the existing layout, so the geometry saved before full
            // screen is kept.
            _layoutInfo.WinState = WinState;
            ViewManager.UpdateState(((FrameworkElement)content.Content)?.DataContext, _layoutInfo);
        }

        private void DetachedView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
        }

        /// <summary>
        /// Applies a saved layout in this order: position and size first, then the display mode,
        /// then WPF maximization. A null layout is ignored.
        /// </summary>
        public void  AdjustDisplay(LayoutInfo layoutInfo)
        {
            if (layoutInfo == null)
            {
                return;
            }

            var screenInfo = layoutInfo;

            Left = screenInfo.Screen.X;
            Top = screenInfo.Screen.Y;
            Width = screenInfo.Width;
            Height = screenInfo.Height;

            _layoutInfo = layoutInfo;

            // If the saved mode equals the current one, SetWinState returns at once, so only the
            // geometry changes.
            SetWinState(_layoutInfo.WinState);
 
            if (_layoutInfo.IsMaximized)
            {
                // Invoke runs synchronously on the UI thread, so the window is maximized before
                // AdjustDisplay returns.
                Dispatcher.Invoke(() => { WindowState = WindowState.Maximized; });
            }

        }

        public void Attach(IDetachableView view)
        {
           _resizableScreen = view as IResizableScreen;
           content.Content = view;

           // Computes the state that follows the current one in the view's chain, so the resize
           // button shows its target before the window is first displayed.
           NextState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
            this.Show();
            this.Activate();
        }

        public void Attach(string region)
        {
            // Prism fills the content control through the named region. No resizable screen is
            // recorded, so this window's mode cannot be cycled.
            RegionManager.SetRegionName(content, region);
            this.Show();
            this.Activate();
        }

        public void Detach(IDetachableView view)
        {
            // Clears the content first so the view is no longer a child of the window when it
            // closes.
            content.Content = null;
            Close();
        }

        public bool ShowMaxResizeButton
        {
            get { return (bool)GetValue(ShellWindow.ShowMaxResizeButtonProperty); }
            set { SetValue(ShellWindow.ShowMaxResizeButtonProperty, value); }
        }

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShellWindow.ShowHeaderProperty); }
            set
            {
                SetValue(ShellWindow.ShowHeaderProperty, value);
            }
        }

        public WinState WinState
        {
            get { return (WinState)GetValue(ShellWindow.WinStateProperty); }
            set
            {
                SetValue(ShellWindow.WinStateProperty, value);
            }
        }

        public WinState NextState
        {
            get { return (WinState)GetValue(ShellWindow.NextStateProperty); }
            set
            {
                SetValue(ShellWindow.NextStateProperty, value);
            }
        }

        private void DialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter;
            // A null command parameter hides the dialog. Any other parameter is shown as the
            // dialog's content.
            if (parameter == null)
            {
                diagCtrl.HideDialog();
                return;
            }

            diagCtrl.ShowDialog(parameter);
        }

        private void Resize_Click(object sender, RoutedEventArgs e) 
        {
            if (_resizableScreen == null)
            {
                return;
            }
            // For example, if the chain says Maximized is followed by FullScreen, a click while
            // Maximized enters FullScreen.
            var state = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
            SetWinState(state);
        }

        private void Vm_OnClose(object sender, EventArgs e)
        {
            // Unsubscribing makes each resizer hide the dialog at most once.
            var vm = sender as OverlayResizeVm;
            if (vm != null)
            {
                vm.OnClose -= Vm_OnClose;
            }

            // HideDialog must run on the UI thread, so calls from other threads are posted through
            // the dispatcher.
            if (CheckAccess())
            {
                diagCtrl.HideDialog();
            }
            else Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                diagCtrl.HideDialog();
            }));
        }

        public void SetWinState(WinState state)
        {
            // Requests for the current state, and every Backdrop request, change nothing and raise
            // no event.
            if (state == WinState) 
                return;
            if (state == WinState.Backdrop) 
                return;

            switch (state)
            {
                // Borderless, topmost and maximized over the taskbar, with all chrome hidden. The
                // current WindowState is saved first so it can be restored later.
                case WinState.FullScreen:
                    _isFullScreenRendered = true;
                    ShowHeader = true;
                    WindowStyle = WindowStyle.None;
                    Topmost = true;
                    ShowCloseButton = false;
                    ShowTitleBar = false;
                    IgnoreTaskbarOnMaximize = true;
                    ShowMinButton = false;
                    ShowMaxResizeButton = false;
                    _prevState = WindowState;
                    WindowState = WindowState.Maximized;
                    
                    break;
                case WinState.Overlay:
                    // WinState is still the old value here, so from Maximized the window first
                    // goes through the whole FullScreen branch (saving _prevState and raising
                    // WinStateChanged) and only then becomes Overlay.
                    if (WinState != WinState.FullScreen)
                    {
                        // Get to FScreen beforce resolving to overlay or else there will be inconsistencies
                        SetWinState(WinState.FullScreen);
                    }

                    _isFullScreenRendered = true;
                    WindowStyle = WindowStyle.None;

                    // loadDialog since overlay in maximized app too
                    var vm = GetDialogVm();

                    ShowTitleBar = false;
                    ShowHeader = false;
                    ShowCloseButton = false;
                    ShowMinButton = false;
                    ShowMaxResizeButton = false;
                    // The resizer view model is shown as a small dialog that closes itself through
                    // HideAfter(3) or its close command, which also serves as the dialog's cancel
                    // command.
                    var resizer = new OverlayResizeVm();
                    resizer.OnClose += Vm_OnClose;
                    resizer.HideAfter(3);
                    vm.Content = resizer;
                    diagCtrl.ShowDialog(vm);

                    IgnoreTaskbarOnMaximize = true;
                    vm.CancelCommand = resizer.CloseDialogCommand;
                    break;
                case WinState.Maximized:
                    // we save position before fullscreen/overlay and we use same to achieve maximized
                    // HOWEVER if a request is from overlay to maximized then we don't have any info of position 
                    // since there is no saving happening for this (since that info is overwritten by full screen info)
                    if (_prevState != WindowState.Maximized)
                    {
                        Top = _layoutInfo.Screen.Y;
                        Left = _layoutInfo.Screen.X;
                        Height = _layoutInfo.Height;
                        Width = _layoutInfo.Width;
                    }
                    _isFullScreenRendered = false;
                    ShowHeader = true;
                    ShowCloseButton = true;
                    ShowMinButton = true;
                    ShowMaxResizeButton = true;
                    ResizeMode = ResizeMode.CanResize;
                    // setting init value same as final val doesn't trigger changed callback
                    // but for stretching we need to trigger callback only so adding/removing a minute val
                    // to trigger it
                    Left += 1;
                    Left -= 1;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    Topmost = false;
                    IgnoreTaskbarOnMaximize = false;
                    ShowTitleBar = true;
                    // Clearing _prevState afterwards stops a later Maximized request from
                    // restoring a stale WindowState.
                    if (_prevState.HasValue)
                    {
                        WindowState = _prevState.Value;
                        _prevState = null;
                    }

                    break;
            }

           // WinState is assigned only after the switch because the Overlay branch compares
           // against the previous value.
           WinState = state;
           if (_resizableScreen != null)
           {
               // Recomputes the button's target from the new state.
               NextState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
           }
            // Saves the new mode to the layout, then tells listeners.
            UpdateWinStateInfo();
           WinStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private DialogVm GetDialogVm()
        {
            // A fixed 400x200 dialog placed 300 units from the top.
            return new DialogVm
            {
                Margin = new Thickness(0, 300, 0, 0),
                Width = 400,
                Height = 200
            };
        }

        private void window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter leaves FullScreen or Overlay for Maximized. In any other state it does
            // nothing.
            if (e.Key == Key.Enter)
            {
                if (this.WinState == WinState.Overlay)
                {
                    SetWinState(WinState.Maximized);
                } else if (this.WinState == WinState.FullScreen)
                {
                    SetWinState(WinState.Maximized);
                }
            }
        }

        private void diagCtrl_VisibilityChanged(bool obj)
        {
            // The overlay's visibility is published with the same hash code that was set as this
            // window's UI context.
            _eventAggregator.GetEvent<OverlayEvent>().Publish(new OverlayEventContext()
            {
                Context = GetHashCode(), 
                State = obj
            });
        }

        public void Dispose()
        {
            // The tag marks this close as not coming from the close button. Close is skipped if
            // the window is already closing, so Close is never called again from inside a close.
            Tag = "Closing_But_Not_By_Close_Button";
            if (!_isClosing)
            {
                Close();
            }
        }

        private void MonitorIdNotify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must read as an integer, otherwise int.Parse throws. The monitor-id
            // panel is shown only for ids above zero.
            var id = (e.Parameter).ToString();
            _monitorId = int.Parse(id);
            TxtMonitorId.Text = id;
            if (_monitorId > 0)
            {
                MonitorIdContainer.Visibility = Visibility.Visible;
            }
        }

    }
}
