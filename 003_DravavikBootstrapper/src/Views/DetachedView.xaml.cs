/*
 * Hosts one detached module view, or a Prism region, in a MahApps window, and moves that window
 * between Normal, Maximized, FullScreen and FullScreenResizing. The resize button, the Escape key
 * and PLC full-screen commands for this window's monitor all go through SetWinState. SetWinState
 * swaps the window chrome, restores saved bounds, and then syncs NextState with the hosted view's
 * state chain. Moves and resizes are throttled and saved as a LayoutInfo in the ViewManager, keyed
 * by the hosted view's DataContext, except while full screen. Closing stops the PLC feed, runs the
 * hosted view model's closing command and then the window view model's close command.
 */
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.App;
using System;
using System.Linq;
using Dravavik.Common.UI.Behaviors;
using MahApps.Metro.Controls;
using Dravavik.Common.Persistence;
using Prism.Events;
using Prism.Navigation.Regions;
using System.Reactive.Linq;
using ReactiveUI;
using System.ComponentModel;
using System.Windows.Controls;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Bootstrapper.ViewModels;


namespace Dravavik.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for DetachedView.xaml
    /// </summary>
    public partial class DetachedView :  MetroWindow, IViewContainer,
        IDisposable, INotifyAppResize, IHandleAppResize, IFloatingViewContainer
    {
        
        /// <summary>
        /// Gives UpdateLayoutInfo the window's native handle, from which
        /// System.Windows.Forms.Screen finds the monitor the window is on.
        /// </summary>
        private readonly System.Windows.Interop.WindowInteropHelper _windowInteropHelper;
        /// <summary>
        /// Set only by the view overload of Attach. It stays null for a window attached by region
        /// name, so Resize_Click does nothing and SetWinState skips FollowStateChain.
        /// </summary>
        private IResizableScreen _resizableScreen;
        /// <summary>
        /// A PLC FullScreenCommand acts only when its MonitorNumber equals this value. It starts at
        /// 0, so a window matches monitor 0 commands until MonitorIdNotify_Executed sets its id.
        /// </summary>
        private int _monitorId = 0;
        /// <summary>
        /// True in FullScreen and FullScreenResizing. It blocks the throttled move and size
        /// handlers and UpdateLayoutInfo, so full-screen bounds never overwrite the saved normal
        /// layout.
        /// </summary>
        private bool _isFullScreenRendered =false;
        /// <summary>
        /// Last geometry recorded by UpdateLayoutInfo or given to AdjustDisplay. SetWinState reads
        /// it back when leaving full screen.
        /// </summary>
        private LayoutInfo _layoutInfo;
        /// <summary>
        /// WPF WindowState captured on entering FullScreen. It is restored and cleared on the way
        /// back to Normal or Maximized.
        /// </summary>
        private WindowState? _prevState =null;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Set by the Closing handler so that Dispose does not call Close again on a window already
        /// closing.
        /// </summary>
        private bool _isClosing;
        private IDisposable _plcSubscription;

        public IViewManager ViewManager { get; set; }

        
        /// <summary>
        /// Raised at the end of every SetWinState call that does not return early.
        /// </summary>
        public event EventHandler WinStateChanged;

        #region Wpf Properties

        /// <summary>
        /// AddOwner lets this window use ShellWindow's dependency properties, so the wrapper
        /// properties below read and write the same property identifiers.
        /// </summary>
        static DetachedView()
        {
            ShellWindow.ShowHeaderProperty.AddOwner(typeof(DetachedView));
            ShellWindow.WinStateProperty.AddOwner(typeof(DetachedView));
            ShellWindow.NextStateProperty.AddOwner(typeof(DetachedView));
            ShellWindow.ShowMaxResizeButtonProperty.AddOwner(typeof(DetachedView));
        }



        #endregion

        public DetachedView(IPLCCommandSource plcCommandSource, IEventAggregator eventAggregator)
        {
            InitializeComponent();
           
            this._windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
            WinState = WinState.Normal;
            this._eventAggregator = eventAggregator;
            this.Closing += DetachedView_Closing;
            this.Loaded += DetachedView_Loaded;

            // Only the last LocationChanged in a one-second quiet period reaches UpdateLayoutInfo,
            // and nothing is recorded before ViewManager is set or while full screen. ObserveOn
            // brings the result back to the UI thread, because Throttle emits on a timer and
            // UpdateLayoutInfo reads window properties.
            var locationChanged= Observable
                .FromEventPattern<EventHandler, EventArgs>(
                    h => this.LocationChanged += h,
                    h => this.LocationChanged -= h)
                .Where(_ => ViewManager != null && !_isFullScreenRendered) 
                .Throttle(TimeSpan.FromSeconds(1))
                .ObserveOn(RxApp.MainThreadScheduler);
            locationChanged.Subscribe(_ => this.UpdateLayoutInfo());


            // A drag resize raises many SizeChanged events but produces a single save, one second
            // after the last one.
            var sizeChanged = Observable
                .FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                    h => this.SizeChanged += h,
                    h => this.SizeChanged -= h)
                .Where(_ => ViewManager != null && !_isFullScreenRendered)
                .Throttle(TimeSpan.FromSeconds(1))
                .ObserveOn(RxApp.MainThreadScheduler);
            sizeChanged.Subscribe(_ => this.UpdateLayoutInfo());


            // Full-screen commands are marshalled to the dispatcher at Render priority. The
            // subscription is disposed in the Closing handler.
            _plcSubscription = plcCommandSource.GetCommandStream<FullScreenCommand>(600)
                .ObserveOnDispatcher(System.Windows.Threading.DispatcherPriority.Render)
                .Subscribe(HandlePlcCommand);
     
        }

        private void HandlePlcCommand(FullScreenCommand command)
        {
            // A command reaches every detached window, but only the window whose _monitorId equals
            // MonitorNumber steps its state, exactly as a resize-button click would.
            if (command.MonitorNumber == _monitorId)
            {
                Resize_Click(this, null);
            }
        }

        private void DetachedView_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a ViewManager the first layout is not recorded, because UpdateLayoutInfo
            // reports straight to it.
            if (ViewManager != null)
            {
                UpdateLayoutInfo();
            }
   
            if (AppConfigService.DebugModeEnabled)
            {
                this.WindowTitleBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                this.NonActiveWindowTitleBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                this.Title += " (Debug Mode)";
            }
             // The window's hash code becomes its UI context. diagCtrl_VisibilityChanged publishes
             // the same hash, so overlay events can be matched to this window.
             SetValue(UIContextBehavior.UiContextProperty, GetHashCode());
        }

        public LayoutInfo GetLayoutInfo()
        {
            // Returns null when no ViewManager is set. The key passed is the hosted view's
            // DataContext, which is null when the content is not a FrameworkElement.
            return ViewManager?.GetLayoutInfo((this.content.Content as FrameworkElement)?.DataContext);
        }

        private void UpdateLayoutInfo()
        {
            if (_isFullScreenRendered)
                return;
            // Both the WPF maximized flag and this window's own WinState are saved, so
            // AdjustDisplay can restore either one.
            var info= System.Windows.Forms.Screen.FromHandle(this._windowInteropHelper.Handle);
            _layoutInfo = new LayoutInfo
            {
                DeviceName = info.DeviceName,
                IsMaximized = this.WindowState == WindowState.Maximized,
                Screen = new Point(this.Left, this.Top),
                Height = this.Height,
                Width = this.Width,
                WinState = WinState,
            };
            ViewManager.UpdateState((this.content.Content as FrameworkElement)?.DataContext, _layoutInfo);
        }

        private void UpdateWinStateInfo()
        {
            // Nothing is reported until a layout has been recorded or applied.
            if(_layoutInfo == null) return;
            _layoutInfo.WinState = WinState;
            ViewManager.UpdateState((this.content.Content as FrameworkElement)?.DataContext, _layoutInfo);
        }

        private void DetachedView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
            // The PLC subscription ends first, so no further full-screen commands are handled
            // while the window closes.
            _plcSubscription?.Dispose();
            // The hosted module's view model runs its ClosingViewCommand with no argument. A view put
            // back through Attach has left the window before it closes.
            var hosted = (this.content.Content as FrameworkElement)?.DataContext;
            (hosted?.GetType().GetProperty("ClosingViewCommand")?.GetValue(hosted) as ICommand)?.Execute(null);
            (DataContext as DetachedVm)?.CloseViewCommand.Execute(null);
        }

        public void AdjustDisplay(LayoutInfo layoutInfo)
        {
            // A null layout leaves the window with the bounds it opened with.
            if (layoutInfo == null) return;
           
            var viewPosition = new
            {
                X = layoutInfo.Screen.X,
                Y = layoutInfo.Screen.Y,
                Height = layoutInfo.Height,
                Width = layoutInfo.Width
            };

         

            // The bounds are set here directly because SetWinState returns early when the saved
            // state equals the current one. For example, a saved Normal on a window still in its
            // initial Normal state would apply nothing.
            this.Left = viewPosition.X;
            this.Top = viewPosition.Y;
            this.Width = layoutInfo.Width;
            this.Height = layoutInfo.Height;
            // The caller's object is kept, so later UpdateWinStateInfo calls change and report
            // that same instance.
            this._layoutInfo = layoutInfo;
            SetWinState(_layoutInfo.WinState);


            // Maximizing comes after the normal bounds are set, so those bounds are the size WPF
            // restores to.
            if (_layoutInfo.IsMaximized)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.WindowState = WindowState.Maximized;
                });
            }
        }

        public void Attach(IDetachableView view)
        {
            // Must be set before FollowStateChain, which reads the view's state chain.
            _resizableScreen = view as IResizableScreen;
            
            this.content.Content = view;
            
            // Aligns WinState and NextState with the view's chain before the window is shown.
            FollowStateChain();
            Show();
            Activate();
        }

        public void Attach(string region)
        {
            // Prism fills the content control through the named region, so _resizableScreen stays
            // null for this window.
            RegionManager.SetRegionName(this.content, region);
            Show();
            Activate();
        }


        // Puts the view back into the tab control it was detached from.
        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            // The window view model's attach command receives both the hosted view and this
            // container.
            if (this.content.Content is IDetachableView view)
            {
                (DataContext as DetachedVm)?.AttachViewCommand.Execute(new ViewCommandParameter<IDetachableView, IViewContainer> { Item1 = view, Item2 = this });
            }
        }

        public void Detach(IDetachableView view)
        {
            // Content is cleared before Close, so the view is already out of this window when the
            // Closing handler runs.
            this.content.Content = null;
            Close();
        }

        #region Wpf Wrappers

        public bool ShowMaxResizeButton
        {
            get { return (bool)GetValue(ShellWindow.ShowMaxResizeButtonProperty); }
            set { SetValue(ShellWindow.ShowMaxResizeButtonProperty, value); }
        }

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShellWindow.ShowHeaderProperty); }
            set { SetValue(ShellWindow.ShowHeaderProperty, value); }
        }

        public WinState WinState
        {
            get { return (WinState)GetValue(ShellWindow.WinStateProperty); }
            set { SetValue(ShellWindow.WinStateProperty, value); }
        }

        public WinState NextState
        {
            get { return (WinState)GetValue(ShellWindow.NextStateProperty); }
            set { SetValue(ShellWindow.NextStateProperty, value); }
        }
        #endregion

        private void DialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A null parameter hides the dialog. Any other value is passed as a DialogVm, which is
            // null when the parameter is of another type.
            var content = e.Parameter;
            if (content == null)
            {
                diagCtrl.HideDialog();
                return;
            }
            diagCtrl.ShowDialog(content as DialogVm);
        }

        private void Resize_Click(object sender, RoutedEventArgs e)
        {
            // A window attached by region name has no state chain to step.
            if (_resizableScreen == null) return;
            // Looks up the current WinState in the view's chain and takes the state linked after
            // it. For example, if the chain links Normal to FullScreen, a click in Normal switches
            // to FullScreen.
            WinState state = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
            SetWinState(state);
        }

        private void Vm_OnClose(object sender, EventArgs e)
        {
            // Unhooking stops the overlay view model from keeping a reference to this window.
            // HideDialog is queued to the dispatcher when OnClose is raised off the UI thread.
            if (sender is OverlayResizeVm vm)
                vm.OnClose -= Vm_OnClose;
            if (this.CheckAccess())
                this.diagCtrl.HideDialog();
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => { this.diagCtrl.HideDialog(); }));
            }
           
        }

        public void SetWinState(WinState state)
        {
            // An unchanged state returns at once, and Minimized is never applied through this
            // method.
            if (state == WinState || state == WinState.Minimized)
                return;

            switch (state)
            {
                // Removes all chrome, keeps the window on top and maximizes it over the taskbar.
                // _prevState keeps the WPF state so it can be restored later.
                case WinState.FullScreen:
                    _isFullScreenRendered = true;
                    ShowHeader = true;
                    WindowStyle = WindowStyle.None;
                    this.Topmost = true;
                    this.ShowCloseButton = false;
                    this.ShowTitleBar = false;
                    this.IgnoreTaskbarOnMaximize = true;
                    this.ShowMinButton = false;
                    this.ShowMaxResizeButton = false;
                    _prevState = this.WindowState;
                    this.WindowState = WindowState.Maximized;
                    break;
                case WinState.FullScreenResizing:
                    // From any other state this first runs the FullScreen case, which records
                    // _prevState, sets WinState and raises WinStateChanged, before the header is
                    // hidden.
                    if (this.WinState != WinState.FullScreen)
                    {
                        SetWinState(WinState.FullScreen);
                    }
                    _isFullScreenRendered = true;
                    WindowStyle = WindowStyle.None;
                    var vm = GetDialogVm();
                    this.ShowTitleBar = false;
                    ShowHeader = false;
                    this.ShowCloseButton = false;
                    this.ShowMinButton = false;
                    this.ShowMaxResizeButton = false;
                    // The resize overlay's OnClose hides the dialog, and its CloseDialogCommand
                    // also serves as the dialog's cancel command.
                    var content = new OverlayResizeVm();
                    content.OnClose += Vm_OnClose;
                    content.HideAfter(3);
                    vm.Content = content;
                    this.diagCtrl.ShowDialog(vm);
                    this.IgnoreTaskbarOnMaximize = true;
                    
                    vm.CancelCommand = content.CloseDialogCommand;
                    break;
                case WinState.Normal:
                case WinState.Maximized:
                    // A window that was maximized before full screen skips the saved geometry.
                    // Restoring WindowState below handles it instead. A window just attached has
                    // no layout yet, so it keeps the bounds it opened with.
                    if (_prevState != WindowState.Maximized && _layoutInfo != null)
                    {
                        this.Top = _layoutInfo.Screen.Y;
                        this.Left = _layoutInfo.Screen.X;
                        this.Height = _layoutInfo.Height;
                        this.Width = _layoutInfo.Width;
                    }
                    _isFullScreenRendered = false;
                    ShowHeader = true;
                    this.ShowCloseButton= true;
                    ShowMinButton = true;
                    ShowMaxResizeButton = true;
                    this.ResizeMode = ResizeMode.CanResize;

                    //Trigger dragger event mimicking window size change to resolve weird drag behavior after maximize
                    this.Left += 1;
                    this.Left -= 1;
                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                    this.Topmost = false;
                    this.IgnoreTaskbarOnMaximize = false;
                    this.ShowTitleBar = true;
                    if (_prevState != null)
                    {
                        this.WindowState = _prevState.Value;
                        _prevState = null;
                    }
                    break;
               
            }
            // WinState is set before FollowStateChain, so the chain lookup uses the new state and
            // a nested SetWinState call for the same state returns early.
            WinState = state;
            if(_resizableScreen!=null)
                FollowStateChain();
            // Runs after every window property is set: it stores the new state in the layout held
            // by ViewManager, then notifies listeners.
            UpdateWinStateInfo();
            WinStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A state the view's chain lacks moves on to the chain's next state, as the shell does;
        /// otherwise NextState follows the chain from the current state.
        /// </summary>
        private void FollowStateChain()
        {
            if (_resizableScreen.ResizableStateChain.Find(WinState) == null)
                SetWinState(_resizableScreen.ResizableStateChain.NextState.State);
            else
                NextState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
        }

        private DialogVm GetDialogVm()
        {
            // Every resize overlay opens in a 400 by 200 dialog placed 300 units from the top.
            return new DialogVm
            {
                Margin = new Thickness(0, 300, 0, 0),
                Width = 400,
                Height = 200,
            };
        }

        private void window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape leaves either full-screen state for Normal. In Normal or Maximized it
                // changes nothing here.
                if (WinState == WinState.FullScreenResizing)
                {
                    SetWinState(WinState.Normal);
                }else if (WinState == WinState.FullScreen)
                {
                    SetWinState(WinState.Normal);
                }
            }

            // Runs for every key, Escape included.
            HandlePopupNavigation(e);
        }

        private void HandlePopupNavigation(KeyEventArgs e)
        {
            // Only Tab and arrow keys whose source is an HwndHostEx are marked handled and redone
            // in WPF. Tab moves focus backward while either Shift key is held and forward
            // otherwise, and arrows are raised again as KeyDown on the focused element.
            if (e.OriginalSource is Dravavik.Common.UI.Controls.PlayerControl.CustomControl.HwndHostEx)
            {
                if (e.Key == Key.Tab || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
                {
                    e.Handled = true;
                    if (e.Key == Key.Tab)
                    {
                        TraversalRequest request = new TraversalRequest(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next);
                        UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus != null)
                        {
                            keyboardFocus.MoveFocus(request);
                        }                        
                    }
                    else
                    {
                        var target = Keyboard.FocusedElement;
                        var routedEvent = Keyboard.KeyDownEvent;
                        if (target is System.Windows.Media.Visual)
                        {
                            // The re-raised event carries timestamp 0 and the presentation source
                            // of the focused element.
                            target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual((System.Windows.Media.Visual)target), 0, e.Key) { RoutedEvent = routedEvent });
                        }
                    }
                }
            }
        }

        private void diagCtrl_VisibilityChanged(bool isVisible)
        {
            // Keyed by the same hash code that the Loaded handler stored as this window's UI
            // context.
            _eventAggregator.GetEvent<OverlayEvent>().Publish(new OverlayEventContext()
            {
                Context = this.GetHashCode(),
                State = isVisible
            });
        }
       
        #region Dispose Call

        public void Dispose()
        {
            // Tag records that this close came through Dispose. Close is skipped when the window
            // is already closing, so it runs once.
            Tag = "Closing_But_Not_By_Close_Button";
            if (!_isClosing)
            {
                this.Close();
            }
        }

        #endregion

        #region MonitorId notify
        private void MonitorIdNotify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter's text becomes the monitor id. The label is only made visible for ids
            // above 0, so monitor 0 never shows it.
            var content = e.Parameter.ToString();
            _monitorId = int.Parse(content);
            TxtMonitorId.Text = content ;
            if (_monitorId > 0) MonitorIdContainer.Visibility = Visibility.Visible;
        }
        #endregion

        public event Action OnDispose;
        
        #region IFloatingView

        public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper)
        {
            if (floatingVmWrapper != null)
            {
                // Runs at once on the UI thread and is otherwise queued to the dispatcher. A null
                // wrapper is ignored.
                if (Dispatcher.CheckAccess())
                {
                    this.FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
                }
                else
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
                    }));
                }
            }
        }

        public void CloseView(FloatingVmWrapper floatingVmWrapper)
        {
           //Not implemented
        }

        #endregion


        public void SetContext(string context)
        {
            //Not implemented
        }

        #region INotifyAppResize

        System.Windows.WindowState INotifyAppResize.WindowState
        {
            // The interface's WindowState and StateChanged map to WPF's own members, not to
            // WinState.
            get { return base.WindowState; }
            set { base.WindowState = value; }
        }

        event EventHandler INotifyAppResize.StateChanged
        {
            add { base.StateChanged += value; }
            remove { base.StateChanged -= value; }
        }

        #endregion
    }
}
