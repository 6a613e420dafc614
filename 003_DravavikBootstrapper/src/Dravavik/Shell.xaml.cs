/*
 * Hosts the application shell window and drives its own window-state machine (Normal, Maximized,
 * FullScreen, FullScreenResizing), with AppPage ignored by SetWinState. State changes come from
 * resize commands that walk the registered screen's ResizableStateChain, from PLC
 * FullScreenCommands aimed at this monitor, from the Enter key and from layouts restored through
 * AdjustDisplay. While a user is logged in and the window is not full screen, moves and resizes
 * are throttled into LayoutInfo snapshots that ViewManager stores against the DataContext. Logging
 * out drops the snapshot and restores normal chrome. Closing runs the view model's shutdown,
 * disposes the player and schedules a delayed process kill.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using Dravavik.Bootstrapper.ViewModels;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.PLC.Commands;
using static Dravavik.Common.Modules;
using Dravavik.Common.Persistence;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Controls.PlayerControl;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using MahApps.Metro.Controls;
using CefSharp;
using CefSharp.Wpf;
using ReactiveUI;
using Dravavik.Common.UI.Controls.PlayerControl.CustomControl;
using Prism.Events;

namespace Dravavik;

/// <summary>
/// Interaction logic for Shell.xaml
/// </summary>
public partial class ShellWindow : MetroWindow, IShellView, IFloatingViewContainer
{
    /// <summary>
    /// Supplies the window handle that UpdateLayoutInfo passes to Screen.FromHandle to find the
    /// monitor the window is on.
    /// </summary>
    private readonly WindowInteropHelper _windowInteropHelper;
    /// <summary>
    /// Set by CommandBinding_Executed from the command parameter and null until then.
    /// HandlePlcCommand and SetWinState check for null before using its chain.
    /// </summary>
    private IResizableScreen _resizableScreen;
    private readonly ISystemLogger _logger;
    private IObservable<System.Reactive.EventPattern<EventArgs>> _locationUpdates;
    private IObservable<System.Reactive.EventPattern<System.Windows.SizeChangedEventArgs>> _resizeUpdates;
    /// <summary>
    /// Set from MonitorIdNotify_Executed and 0 until then. A PLC full-screen command acts only when
    /// its MonitorNumber equals this value.
    /// </summary>
    private int _monitorId;
    /// <summary>
    /// Logical shell state, kept apart from WPF's WindowState. SetWinState applies the chrome for a
    /// state before it assigns this property.
    /// </summary>
    public static readonly DependencyProperty WinStateProperty = DependencyProperty.Register(
        nameof(WinState), typeof(WinState), typeof(ShellWindow), new PropertyMetadata(WinState.Normal));

    /// <summary>
    /// State the next resize step would reach, copied from the chain by FollowStateChain.
    /// </summary>
    public static readonly DependencyProperty NextStateProperty = DependencyProperty.Register(
        nameof(NextState), typeof(WinState), typeof(ShellWindow), new PropertyMetadata(WinState.Normal));

    public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register(
        nameof(ShowHeader), typeof(bool), typeof(ShellWindow), new PropertyMetadata(true));

    public static readonly DependencyProperty ShowMaxResizeButtonProperty = DependencyProperty.Register(
        nameof(ShowMaxResizeButton), typeof(bool), typeof(ShellWindow), new PropertyMetadata(true));

    /// <summary>
    /// True while FullScreen or FullScreenResizing is applied, which keeps full-screen bounds out
    /// of the stored layout. ResetToNormalLayout clears it.
    /// </summary>
    private bool _isFullScreenRendered;
    /// <summary>
    /// Last captured or restored layout. It is null before the first capture or AdjustDisplay, and
    /// is set back to null on logout.
    /// </summary>
    private LayoutInfo _layoutInfo;
    private readonly IPlayerService _playerService;
    private readonly ISystemInfra _systemInfra;
    private readonly IAuthService _authService;
    /// <summary>
    /// WindowState saved when FullScreen is entered; the Normal/Maximized branch restores it and
    /// sets this back to null.
    /// </summary>
    private WindowState? _prevState;
    private readonly IEventAggregator _eventAggregator;

    public event EventHandler WinStateChanged;

    public ShellWindow(
        ILoggerFactory loggerFactory,
        IViewManager viewManager,
        IPLCCommandSource plcCommandSource,
        IPlayerService playerService,
        ISystemInfra systemInfra,
        IAuthService authService,
        IEventAggregator eventAggregator)
    {
        InitializeComponent();

        _windowInteropHelper = new WindowInteropHelper(this);
        _logger = loggerFactory.GetSystemLogger(ShellModule);
        ViewManager = viewManager;
        Dispatcher.UnhandledException += Dispatcher_UnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        WinState = WinState.Normal;


        // ObserveOnDispatcher moves delivery onto the UI thread, which HandlePlcCommand needs
        // because it changes window properties.
        plcCommandSource.GetCommandStream<FullScreenCommand>(600)
            .ObserveOnDispatcher(DispatcherPriority.Render)
            .Subscribe(HandlePlcCommand);

        // The Where filters read _authService each time an event arrives, not when the pipeline is
        // built, so assigning the field a few lines below still reaches them.
        ConfigureLayoutUpdate();
        Closed += ShellWindow_Closed;
        Closing += ShellWindow_Closing;
        _playerService = playerService;
        _systemInfra = systemInfra;
        _authService = authService;
        _eventAggregator = eventAggregator;
        // Only a false value (logged out) is acted on, and only when a layout was stored. WinState
        // itself is left unchanged here.
        _authService.LoginStatusStream.Subscribe(v =>
        {
            if (!v)
            {
                // Session ended: reset any stored layout data so persistence doesn't capture stale state.
                if (_layoutInfo != null)
                {
                    _layoutInfo = null;
                    ResetToNormalLayout();
                }
            }
        });
    }

    /// <summary>
    /// Recorded while closing: true when nobody is logged in, which makes ShellWindow_Closed
    /// schedule an earlier kill.
    /// </summary>
    private bool _disposeProcess;

    /// <summary>
    /// The 5-second kill runs on a pool task so closing is not blocked. It is scheduled whether or
    /// not a user is logged in, so it also follows the 2-second kill from ShellWindow_Closed.
    /// </summary>
    private void ShellWindow_Closing(object? sender, CancelEventArgs e)
    {
        _disposeProcess = !_authService.IsLoggedIn;
        (DataContext as ShellVm)?.ShutdownCommand.Execute(null);
        _playerService.DisposeGST();
        Task.Run(async () =>
        {
            await Task.Delay(5000);
            _systemInfra.KillProcess();
        });
    }

    /// <summary>
    /// Advances the resize chain one step for this window only. Example: with _monitorId 2, a
    /// command for monitor 2 runs Resize_Click while a command for monitor 1 is ignored. Nothing
    /// happens before a resizable screen is registered.
    /// </summary>
    private void HandlePlcCommand(FullScreenCommand command)
    {
        if (command.MonitorNumber == _monitorId && _resizableScreen != null)
            Resize_Click(this, null);
    }

    private void ShellWindow_Closed(object? sender, EventArgs e)
    {
        Application.Current?.Shutdown();

        if (_disposeProcess)
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                _systemInfra.KillProcess();
            });
    }

    /// <summary>
    /// Location and size events pass only while logged in and not full screen. Throttle emits a
    /// burst's last event after one quiet second, so a 3-second drag gives one UpdateLayoutInfo
    /// call one second after it stops. Throttle fires on a timer thread, hence ObserveOn the main
    /// thread.
    /// </summary>
    private void ConfigureLayoutUpdate()
    {
        _locationUpdates = Observable
            .FromEventPattern<EventHandler, EventArgs>(
                h => LocationChanged += h,
                h => LocationChanged -= h)
            .Where(_ => !_isFullScreenRendered && _authService.IsLoggedIn)
            .Throttle(TimeSpan.FromSeconds(1));

        _locationUpdates
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateLayoutInfo(); });

        _resizeUpdates = Observable
            .FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                h => SizeChanged += h,
                h => SizeChanged -= h)
            .Where(_ => !_isFullScreenRendered && _authService.IsLoggedIn)
            .Throttle(TimeSpan.FromSeconds(1));

        _resizeUpdates
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateLayoutInfo(); });

        Loaded += ShellWindow_Loaded;
    }

    /// <summary>
    /// Captures the first layout when a user is already logged in. If both debug and QA mode are
    /// on, both suffixes are appended and the QA colour, set second, wins.
    /// </summary>
    private void ShellWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (ViewManager != null && _authService.IsLoggedIn)
        {
            UpdateLayoutInfo();
        }

        if (AppConfigService.DebugModeEnabled)
        {
            WindowTitleBrush = new SolidColorBrush(Colors.Red);
            NonActiveWindowTitleBrush = new SolidColorBrush(Colors.Red);
            this.Title += " (Debug Mode)";
        }

        if (AppConfigService.QAModeEnabled)
        {
            WindowTitleBrush = new SolidColorBrush(Colors.DarkOliveGreen);
            NonActiveWindowTitleBrush = new SolidColorBrush(Colors.DarkOliveGreen);
            this.Title += " (QA Mode)";
        }

        // The same GetHashCode value is sent as Context in diagCtrl_VisibilityChanged's
        // OverlayEvent.
        this.SetValue(UIContextBehavior.UiContextProperty, this.GetHashCode());

        
        // CEF may be initialised only once per process. Each run gets its own cache folder under a
        // fresh GUID in the temp path.
        if (!Cef.IsInitialized)
        {
            CefSettings settings = new();
            settings.LogSeverity = LogSeverity.Disable;
            settings.CachePath = Path.Combine(Path.GetTempPath(), $"CefSharp\\{Guid.NewGuid()}\\Cache");
            Cef.Initialize(settings);
        }

    }

    /// <summary>
    /// Builds a fresh snapshot: monitor device name, maximized flag, top-left corner, size and
    /// logical WinState. It then hands that snapshot to ViewManager keyed by the current
    /// DataContext.
    /// </summary>
    private void UpdateLayoutInfo()
    {
        if (_isFullScreenRendered) return;

        var currentScreen = System.Windows.Forms.Screen.FromHandle(_windowInteropHelper.Handle);

        _layoutInfo = new LayoutInfo()
        {
            DeviceName = currentScreen.DeviceName,
            IsMaximized = WindowState == WindowState.Maximized,
            Screen = new Point(this.Left, this.Top),
            Height = this.Height,
            Width = this.Width,
            WinState = WinState
        };

        ViewManager.UpdateState(this.DataContext, _layoutInfo);
    }

    /// <summary>
    /// Refreshes only WinState inside the existing snapshot and keeps its bounds. It does nothing
    /// when no layout has been captured.
    /// </summary>
    private void UpdateWinStateInfo()
    {
        if (_layoutInfo != null)
        {
            _layoutInfo.WinState = WinState;
            ViewManager.UpdateState(this.DataContext, _layoutInfo);
        }
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Logs only; this AppDomain-level handler cannot mark the exception handled.
        _logger.Error(e.ExceptionObject.ToString());
    }

    /// <summary>
    /// While this is true, Dispatcher_UnhandledException logs and marks handled without showing a
    /// message box.
    /// </summary>
    private readonly bool _suppressShellErrors = true;

    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        _logger.Error("UI Error : ", e.Exception);
        // Marking the exception handled keeps the dispatcher running after a UI error.
        e.Handled = true;

        if (!_suppressShellErrors)
        {
            if (e.Exception is not COMException && e.Exception is not Win32Exception)
                MessageBox.Show("Please check shell logs", "Error", MessageBoxButton.OK);
        }
    }

    public WinState WinState
    {
        get => (WinState)GetValue(WinStateProperty);
        set => SetValue(WinStateProperty, value);
    }

    public WinState NextState
    {
        get => (WinState)GetValue(NextStateProperty);
        set => SetValue(NextStateProperty, value);
    }

    public bool ShowHeader
    {
        get => (bool)GetValue(ShowHeaderProperty);
        set => SetValue(ShowHeaderProperty, value);
    }

    public bool ShowMaxResizeButton
    {
        get => (bool)GetValue(ShowMaxResizeButtonProperty);
        set => SetValue(ShowMaxResizeButtonProperty, value);
    }

    /// <summary>
    /// A parameter that is not an IResizableScreen leaves the field null, and the visibility check
    /// then reads through it. A registered but invisible screen is stored without syncing
    /// NextState.
    /// </summary>
    private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        _resizableScreen = e.Parameter as IResizableScreen;

        if (_resizableScreen.IsVisible)
        {
            FollowStateChain();
        }
    }

    /// <summary>
    /// A state the chain of the registered screen lacks moves on to the chain's first next state;
    /// otherwise only NextState follows the chain.
    /// </summary>
    private void FollowStateChain()
    {
        if (_resizableScreen.ResizableStateChain.Find(WinState) == null)
            SetWinState(_resizableScreen.ResizableStateChain.NextState.State);
        else
        {
            // Example: with a chain Normal → FullScreen → Normal and WinState Normal, NextState
            // becomes FullScreen.
            NextState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
        }
    }

    /// <summary>
    /// Dialogs marked non-global are left to other hosts; a null parameter hides the shell dialog
    /// and a global one is shown.
    /// </summary>
    private void DialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var vm = e.Parameter as DialogVm;

        if (vm is { IsGlobal: false })
            return;

        if (vm == null)
            diagCtrl.HideDialog();
        else
            diagCtrl.ShowDialog(vm);
    }

    /// <summary>
    /// Resize user controls (s | f | sf | fs)
    /// </summary>
    private void Resize_Click(object sender, RoutedEventArgs e)
    {
        // Find locates the node for the current state, and its successor is applied. SetWinState
        // then calls FollowStateChain, so NextState is ready for the following click.
        var state = _resizableScreen.ResizableStateChain.Find(WinState)
            .NextState.State;

        SetWinState(state);
    }

    private void Vm_OnClose(object sender, EventArgs e)
    {
        // Unsubscribing first means this runs at most once per overlay.
        if (sender is OverlayResizeVm vm) vm.OnClose -= Vm_OnClose;

        // Both branches hide the dialog and move focus, either directly on the UI thread or queued
        // to it from any other thread.
        if (CheckAccess())
        {
            diagCtrl.HideDialog();
            SetFocus();
        }
        else
            Dispatcher.BeginInvoke(() =>
            {
                diagCtrl.HideDialog();
                SetFocus();
            }, System.Windows.Threading.DispatcherPriority.Normal);
    }

    private void SetFocus()
    {
        // Wrapped lets focus move from the last element back to the first.
        var traversalRequest = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };
        MoveFocus(traversalRequest);
    }

    public void SetWinState(WinState state)
    {
        // Re-applying the current state and requests for AppPage are ignored, so none of the steps
        // below and no WinStateChanged event happen for them.
        if (state == WinState || state == WinState.AppPage) return;

        switch (state)
        {
            case WinState.FullScreen:
                _isFullScreenRendered = true;
                ShowHeader = true;
                WindowStyle = WindowStyle.None;
                Topmost = true;
                ShowCloseButton = false;
                ShowMinButton = false;
                ShowMaxResizeButton = false;
                ShowTitleBar = false;
                IgnoreTaskbarOnMaximize = true;
                // Only this branch saves _prevState, so entering FullScreenResizing from
                // FullScreen keeps the value saved when FullScreen was first entered.
                _prevState = this.WindowState;
                this.WindowState = WindowState.Maximized;
                break;

            case WinState.FullScreenResizing:
                // we will hit this flow if user chose any option like SF or FS
                if (WinState != WinState.FullScreen)
                    SetWinState(WinState.FullScreen);

                _isFullScreenRendered = true;

                // this flow will be executed only if we are NOT in app page i.e.; apps wont come in this flow
                WindowStyle = WindowStyle.None;
                DialogVm dialogCtrlProps = GetDialogVm();
                ShowTitleBar = false;
                ShowHeader = false;
                ShowCloseButton = false;
                ShowMinButton = false;
                ShowMaxResizeButton = false;

                OverlayResizeVm vm = new OverlayResizeVm();
                // OnClose is hooked before HideAfter starts, and Vm_OnClose removes the hook when
                // it runs.
                vm.OnClose += Vm_OnClose;
                vm.HideAfter(3);
                dialogCtrlProps.Content = vm;

                diagCtrl.ShowDialog(dialogCtrlProps);
                IgnoreTaskbarOnMaximize = true;
                // Cancelling the dialog runs the overlay's own close command, which ends in
                // Vm_OnClose.
                dialogCtrlProps.CancelCommand = vm.CloseDialogCommand;

                break;

            // Both targets share one branch; the WPF WindowState comes from _prevState, not from
            // which logical state was asked for.
            case WinState.Normal:
            case WinState.Maximized:
                // Saved bounds are reapplied only when the window was not maximized before full
                // screen and a layout has been captured since login. A maximized window gets its
                // state back below instead.
                if (_prevState != WindowState.Maximized && _layoutInfo != null)
                {
                    this.Top = _layoutInfo.Screen.Y;
                    this.Left = _layoutInfo.Screen.X;
                    this.Height = _layoutInfo.Height;
                    this.Width = _layoutInfo.Width;
                }

                ResetToNormalLayout();

                // Restores, for example, Maximized saved on entering FullScreen. Clearing it keeps
                // a later Normal request from reapplying it.
                if (_prevState != null)
                {
                    this.WindowState = _prevState.Value;
                    _prevState = null;
                }

                break;
        }

        // Assigned after the switch, so inside the cases WinState still holds the previous state,
        // which the FullScreenResizing check relies on.
        WinState = state;

        // NextState is kept in step with the chain only once a resizable screen has been
        // registered by CommandBinding_Executed; a state its chain lacks moves on as there.
        if (_resizableScreen != null)
        {
            FollowStateChain();
        }

        // The snapshot is updated and the event raised last, so handlers see the final state and
        // NextState.
        UpdateWinStateInfo();
        WinStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Restores the chrome the full-screen branches hid and clears _isFullScreenRendered. Left is
    /// moved by one and back, leaving it unchanged overall.
    /// </summary>
    private void ResetToNormalLayout()
    {
        _isFullScreenRendered = false;
        ShowHeader = true;
        ShowCloseButton = true;
        ShowMinButton = true;
        ShowMaxResizeButton = true;
        ResizeMode = ResizeMode.CanResize;
        Left = Left + 1;
        Left = Left - 1;
        WindowStyle = WindowStyle.SingleBorderWindow;
        Topmost = false;
        IgnoreTaskbarOnMaximize = false;
        ShowTitleBar = true;
    }

    private void shell_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter leaves either full-screen state for Normal; popup navigation below still runs for
        // every key.
        if (e.Key == Key.Enter)
        {
            if (WinState == WinState.FullScreenResizing)
                SetWinState(WinState.Normal);
            else if (WinState == WinState.FullScreen)
                SetWinState(WinState.Normal);
        }

        HandlePopupNavigation(e);
    }

    /// <summary>
    /// Acts only on Tab and arrow keys whose source is a hosted HwndHostEx. Marking them handled
    /// stops the host's default handling.
    /// </summary>
    private void HandlePopupNavigation(KeyEventArgs e)
    {
        if (e.OriginalSource is not HwndHostEx)
            return;

        if (e.Key != Key.Tab && e.Key != Key.Right && e.Key != Key.Up && e.Key != Key.Left && e.Key != Key.Down)
            return;

        e.Handled = true;

        if (e.Key == Key.Tab)
        {
            // Shift reverses Tab so focus moves to the previous element.
            var direction = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                ? FocusNavigationDirection.Previous
                : FocusNavigationDirection.Next;

            var request = new TraversalRequest(direction);
            
            if (Keyboard.FocusedElement is UIElement element)
                element.MoveFocus(request);
        }
        else if (Keyboard.FocusedElement is Visual visual)
        {
            var routedEvent = Keyboard.KeyDownEvent;
            // Arrow keys are re-raised as a fresh KeyDown with timestamp 0 on the focused element,
            // so WPF controls receive them.
            var args = new KeyEventArgs(
                Keyboard.PrimaryDevice,
                PresentationSource.FromVisual(visual),
                0,
                e.Key)
            {
                RoutedEvent = routedEvent
            };
            
            Keyboard.FocusedElement.RaiseEvent(args);
        }
    }

    private void HidePlayers()
    {
        (ctnt.Content as IPlayerVisibilityController)?.HidePlayers();
    }

    private void ShowPlayers()
    {
        (ctnt.Content as IPlayerVisibilityController)?.ShowPlayers();
    }

    private void diagCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // While the dialog is visible, every VideoControl in the container is set to 1×1. Hiding
        // the dialog clears those local values, so layout sizes return.
        container.FindVisualChildren<VideoControl>().ToList().ForEach(v =>
        {
            v.SetValue(WidthProperty, diagCtrl.IsVisible ? 1d : DependencyProperty.UnsetValue);
            v.SetValue(HeightProperty, diagCtrl.IsVisible ? 1d : DependencyProperty.UnsetValue);
        });
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
    }

    #region Private Methods

    /// <summary>
    /// Builds the fixed 400×200 frame used for the resize overlay, offset 300 from the top.
    /// </summary>
    private DialogVm GetDialogVm() => new DialogVm()
    {
        Margin = new Thickness(0, 300, 0, 0),
        Width = 400,
        Height = 200
    };

    #endregion

    public IViewManager ViewManager { get; set; }
    public event Action OnDispose;

    private void diagCtrl_VisibilityChanged(bool isVisible)
    {
        // Publishes dialog visibility tagged with this window's hash code, the same value set as
        // UiContext in ShellWindow_Loaded.
        _eventAggregator.GetEvent<OverlayEvent>().Publish(new OverlayEventContext()
        {
            Context = this.GetHashCode(), State = isVisible
        });
    }

    public void Attach(string region)
    {
    }

    public void Attach(IDetachableView view)
    {
    }

    public void Detach(IDetachableView view)
    {
    }

    /// <summary>
    /// Bounds are applied first and a maximized window is dropped to Normal. The snapshot and
    /// logical state are then set, and the window is maximized again only if the saved layout was.
    /// Nothing happens for a null layout or when no dispatcher exists.
    /// </summary>
    public async void AdjustDisplay(LayoutInfo layoutInfo)
    {
        try
        {
            if (layoutInfo == null || System.Windows.Application.Current?.Dispatcher == null)
                return;
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Left = layoutInfo.Screen.X;
                Top = layoutInfo.Screen.Y;
                Width = layoutInfo.Width;
                Height = layoutInfo.Height;

                if (this.WindowState == WindowState.Maximized) this.WindowState = WindowState.Normal;

                _layoutInfo = layoutInfo;
                // When no full-screen _prevState is pending, a Normal or Maximized target
                // reapplies the same bounds from _layoutInfo through SetWinState.
                SetWinState(_layoutInfo.WinState);

                if (_layoutInfo.IsMaximized)
                    Dispatcher.Invoke(() => { this.WindowState = WindowState.Maximized; });
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns null when no ViewManager is set.
    /// </summary>
    public LayoutInfo? GetLayoutInfo() => ViewManager?.GetLayoutInfo(this.DataContext);

    private void MonitorIdNotify_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        string message = e.Parameter.ToString();
        // int.Parse throws on non-numeric text; here that would reach
        // Dispatcher_UnhandledException.
        _monitorId = int.Parse(message);

        TxtMonitorId.Text = message;
    }

    private void RefreshDialog_Executed(object sender, ExecutedRoutedEventArgs e) => diagCtrl.Refresh();


    #region IFloatingViewContainer

    /// <summary>
    /// A null wrapper is ignored. Off the UI thread the command is queued and this method returns
    /// before it runs.
    /// </summary>
    public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper)
    {
        if (floatingVmWrapper == null)
            return;

        // Check if we're on the UI thread
        if (!Dispatcher.CheckAccess())
        {
            // If not on UI thread, dispatch to UI thread
            Dispatcher.BeginInvoke(() =>
            {
                FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
            });
            return;
        }

        // We're on the UI thread, execute directly
        FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
    }

    public void CloseView(FloatingVmWrapper floatingVmWrapper)
    {
    }

    public void SetContext(string context)
    {
    }

    #endregion
    
    private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
       
    }
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        // Outside QA mode no automation peer is returned, so UI automation sees no peer for this
        // window.
        if (!AppConfigService.QAModeEnabled)
            return null;
        return base.OnCreateAutomationPeer();
    }
}
