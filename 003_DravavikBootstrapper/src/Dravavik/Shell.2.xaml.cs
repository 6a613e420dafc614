/*
 * Hosts the main shell window and switches it between a normal bordered layout and two full-screen
 * states. It records the window's monitor, position, size, maximize flag and WinState so the view
 * manager can store them and hand them back later. Window moves and resizes are sampled once a
 * second and, only while a user is logged in and the window is not full screen, turned into a
 * LayoutInfo by UpdateLayoutInfo. SetWinState then keeps that record's WinState current. A resize
 * command stores the screen whose ResizableStateChain decides which state comes next, and both
 * Resize_Click and a PLC FullScreenCommand for this window's monitor number move one step along
 * that chain. Logging out drops the stored layout and restores the normal chrome, and closing
 * shuts the application down, with a delayed process kill when nobody is logged in.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using Prism.Events;
using Dravavik.Bootstrapper.ViewModels;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Persistence;
using Dravavik.Common.Services;
using Dravavik.Common.Services.AppConfig;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Screen = System.Windows.Forms.Screen;

namespace Dravavik;

/// <summary>
///     Interaction logic for Shell.xaml
/// </summary>
public partial class ShellWindow : MetroWindow, IShellView, IViewContainer, INotifyAppResize, IFloatingViewContainer, IHandleAppResize
{
    /// <summary>
    /// App-level window state, separate from WPF's WindowState. SetWinState compares requests
    /// against it, and it is copied into every LayoutInfo.
    /// </summary>
    public static readonly DependencyProperty WinStateProperty =
        DependencyProperty.Register("WinState",
                                    typeof(WinState),
                                    typeof(ShellWindow),
                                    new PropertyMetadata(WinState.Normal));

    /// <summary>
    /// The state the resize chain says follows the current one. It is only recorded here; nothing
    /// in this class applies it directly.
    /// </summary>
    public static readonly DependencyProperty NextStateProperty =
        DependencyProperty.Register("NextState",
                                    typeof(WinState),
                                    typeof(ShellWindow),
                                    new PropertyMetadata(WinState.Normal));

    /// <summary>
    /// Stays true in FullScreen and becomes false only in FullScreenWithResizeButton.
    /// </summary>
    public static readonly DependencyProperty ShowHeaderProperty =
        DependencyProperty.Register("ShowHeader",
                                    typeof(bool),
                                    typeof(ShellWindow),
                                    new PropertyMetadata(true));

    /// <summary>
    /// Hidden in both full-screen states and shown again by ResetToNormalLayout.
    /// </summary>
    public static readonly DependencyProperty ShowMaxResizeButtonProperty =
        DependencyProperty.Register("ShowMaxResizeButton", typeof(bool), typeof(ShellWindow),
                                    new PropertyMetadata(true));

    private readonly Common.Contracts.ISystemLogger _logger;
    private readonly Common.Contracts.IPlayerService _playerService;
    private readonly Common.Contracts.ISystemInfra _systemInfra;
    private readonly Common.Contracts.IAuthService _authService;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Set to true here and never changed in this class, so Dispatcher_UnhandledException only logs
    /// the error and marks it handled.
    /// </summary>
    private readonly bool _suppressShellErrors = true;
    private readonly WindowInteropHelper _windowInteropHelper;
    private IResizableScreen _resizableScreen;
    private IObservable<System.Reactive.EventPattern<EventArgs>> _locationUpdates;
    private IObservable<System.Reactive.EventPattern<SizeChangedEventArgs>> _resizeUpdates;
    private int _monitorId;
    /// <summary>
    /// True while either full-screen state is applied. It blocks layout recording so full-screen
    /// bounds never overwrite the saved normal bounds.
    /// </summary>
    private bool _isFullScreenRendered;
    /// <summary>
    /// The last layout recorded or applied; null means there are no bounds to restore. It is
    /// cleared on logout.
    /// </summary>
    private LayoutInfo _layoutInfo;
    /// <summary>
    /// The WPF WindowState captured on entering FullScreen. It is restored and reset to null when
    /// the window returns to Normal.
    /// </summary>
    private WindowState? _prevState;
    /// <summary>
    /// Decided in Closing, because login state must be read there, and acted on in Closed.
    /// </summary>
    private bool _disposeProcess;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ShellWindow" /> class.
    /// </summary>
    public ShellWindow(ILoggerFactory loggerFactory,
                       IViewManager viewManager,
                       IPLCCommandSource plcCommandSource,
                       IPlayerService playerService,
                       ISystemInfra systemInfra,
                       IAuthService authService,
                       IEventAggregator eventAggregator)
    {
        InitializeComponent();
        // The handle is not read here but later in UpdateLayoutInfo, once the window has been
        // shown and a real handle exists.
        _windowInteropHelper = new WindowInteropHelper(this);

        _logger = loggerFactory.GetSystemLogger(Common.Modules.ShellModule);
        ViewManager = viewManager;

        // The UI-thread handler marks exceptions as handled so the dispatcher keeps running; the
        // AppDomain handler below can only log.
        Dispatcher.UnhandledException += Dispatcher_UnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        WinState = WinState.Normal;

        // Commands are observed on the dispatcher at Render priority so HandlePlcCommand can
        // change window properties directly.
        plcCommandSource.GetCommandStream<FullScreenCommand>()
                        .ObserveOnDispatcher(DispatcherPriority.Render)
                        .Subscribe(HandlePlcCommand);

        ConfigureLayoutUpdate();
        Closed += ShellWindow_Closed;
        Closing += ShellWindow_Closing;
        _playerService = playerService;
        _systemInfra = systemInfra;
        _authService = authService;
        _eventAggregator = eventAggregator;
        // Only a false value with a stored layout does anything: the record is dropped so it
        // cannot be reused, and the normal chrome is restored. True values are ignored.
        _authService.LoginStatusStream.Subscribe(v =>
                                                 {
                                                     if (!v)
                                                     {
                                                         if (_layoutInfo != null)
                                                         {
                                                             _layoutInfo = null;
                                                             ResetToNormalLayout();
                                                         }
                                                     }
                                                 });
    }

    private void ShellWindow_Closing(object sender, CancelEventArgs e)
    {
        _disposeProcess = !_authService.IsLoggedIn;
        // Runs on every close attempt, whatever the login state.
        _playerService.DisposeGST();
    }

    private void ShellWindow_Closed(object sender, EventArgs e)
    {
        // Shutdown is requested first. When nobody was logged in, a thread-pool task kills the
        // process two seconds later, and that task only runs if the process is still alive then.
        Application.Current?.Shutdown();
        if (_disposeProcess)
        {
            Task.Run(async () =>
                     {
                         await Task.Delay(2000);
                         _systemInfra.KillProcess();
                     });
        }
    }

    private void ConfigureLayoutUpdate()
    {
        // The filter is checked when each event arrives, and Sample passes on at most the latest
        // surviving event per second. For example, a drag that raises 30 LocationChanged events
        // within one second produces a single UpdateLayoutInfo, and a quiet second produces none.
        _locationUpdates = Observable.FromEventPattern<EventHandler, EventArgs>
                               (h => LocationChanged += h,
                                h => LocationChanged -= h).Where(v => !_isFullScreenRendered && _authService.IsLoggedIn)
                                                          .Sample(TimeSpan.FromSeconds(1));
        // Sample emits on a timer thread, so the update is marshalled back to the dispatcher
        // before touching window properties.
        _locationUpdates.Subscribe(h => Dispatcher.BeginInvoke((Action)(() => { UpdateLayoutInfo(); })));

        _resizeUpdates = Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>
                                       (h => SizeChanged += h,
                                        h => SizeChanged -= h).Where(v => !_isFullScreenRendered && _authService.IsLoggedIn)
                                                              .Sample(TimeSpan.FromSeconds(1));

        _resizeUpdates.Subscribe(h => Dispatcher.BeginInvoke((Action)(() => { UpdateLayoutInfo(); })));
        Loaded += ShellWindow_Loaded;
    }

    private void ShellWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Takes an initial layout record when the window loads with a user already logged in,
        // before any move or resize has happened.
        if (ViewManager != null && _authService.IsLoggedIn)
        {
            UpdateLayoutInfo();
        }

        if (AppConfigService.DebugModeEnabled)
        {
            WindowTitleBrush = new SolidColorBrush(Colors.Red);
            NonActiveWindowTitleBrush = new SolidColorBrush(Colors.Red);
            Title += " (Debug Mode)";
        }
        
        // When both modes are enabled, this block runs second, so the title bar ends up green and
        // the title carries both suffixes.
        if (AppConfigService.QAModeEnabled)
        {
            WindowTitleBrush    = new SolidColorBrush(Colors.DarkOliveGreen);
            NonActiveWindowTitleBrush = new SolidColorBrush(Colors.DarkOliveGreen);
            Title               += " (QA Mode)";
        }

        // The window's hash code becomes its UI context; diagCtrl_VisibilityChanged publishes the
        // same value as the overlay event Context.
        SetValue(UIContextBehavior.UiContextProperty, GetHashCode());
    }

    private void UpdateLayoutInfo()
    {
        // Leaves the stored record untouched while full screen, so it still holds the
        // normal-layout bounds for SetWinState(Normal) to restore.
        if (_isFullScreenRendered == true)
        {
            return;
        }

        // Screen.FromHandle returns the monitor that holds the largest part of the window, so a
        // window spanning two monitors is recorded against the one it mostly covers.
        var screen = Screen.FromHandle(_windowInteropHelper.Handle);

        // IsMaximized comes from the WPF WindowState, while WinState is the app-level state. The
        // top-left corner is stored as the Screen point.
        _layoutInfo = new LayoutInfo
                      {
                          DeviceName  = screen.DeviceName, IsMaximized = WindowState == WindowState.Maximized,
                          Screen      = new System.Windows.Point(Left, Top),
                          Height      = Height,
                          Width       = Width,
                          WinState    = WinState
                      };

        // DataContext acts as the key; GetLayoutInfo reads back with the same key.
        ViewManager.UpdateState(DataContext, _layoutInfo);
    }

    private void UpdateWinStateInfo()
    {
        // Only refreshes an existing record. Without one, a state change is not reported to the
        // view manager.
        if (_layoutInfo != null)
        {
            _layoutInfo.WinState = WinState;
            ViewManager.UpdateState(DataContext, _layoutInfo);
        }
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        _logger.Error(e.ExceptionObject.ToString());
    }

    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        _logger.Error("UI Error : ", e.Exception);
        // Marking the exception handled stops it from ending the application.
        e.Handled = true;
        if (!_suppressShellErrors                    &&
            !(e.Exception is COMException) &&
            !(e.Exception is Win32Exception))
        {
            System.Windows.MessageBox.Show("Please check shell logs", "Error", MessageBoxButton.OK);
        }
    }

    public WinState WinState
    {
        get { return (WinState)GetValue(WinStateProperty); }
        set { SetValue(WinStateProperty, value); }
    }

    public WinState NextState
    {
        get { return (WinState)GetValue(NextStateProperty); }
        set { SetValue(NextStateProperty, value); }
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

    public event EventHandler WinStateChanged;

    public IViewManager ViewManager { get; set; }

    private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Kept for later use by Resize_Click, HandlePlcCommand and SetWinState's NextState update.
        _resizableScreen = e.Parameter as IResizableScreen;
        if (_resizableScreen.IsVisible)
        {
            // If the current WinState is not in the chain, the state after the chain's head is
            // applied immediately. Otherwise only NextState is updated and nothing is applied.
            if (_resizableScreen.ResizableStateChain.Find(WinState) == null)
            {
                SetWinState(_resizableScreen.ResizableStateChain.NextState.State);
            }
            else
            {
                NextState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
            }
        }
    }

    private void DialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var dialogVm = e.Parameter as DialogVm;
        // Dialogs marked non-global are ignored, a null parameter hides the current dialog, and
        // any other dialog is shown.
        if (dialogVm is { IsGlobal: false })
        {
            return;
        }

        if (dialogVm == null)
        {
            diagCtrl.HideDialog();
        }
        else
        {
            diagCtrl.ShowDialog(dialogVm);
        }
    }

    private void Resize_Click(object sender, RoutedEventArgs e)
    {
        // Moves one step along the chain from the current WinState and applies the result.
        var winState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
        SetWinState(winState);
    }

    private void Vm_OnClose(object sender, EventArgs e)
    {
        // Unsubscribes so the overlay view model no longer calls back into this window.
        if (sender is OverlayResizeVm vm)
        {
            vm.OnClose -= Vm_OnClose;
        }

        // Handles the event being raised from any thread, running the hide-and-focus step inline
        // on the UI thread and queuing it otherwise.
        if (CheckAccess())
        {
            diagCtrl.HideDialog();
            SetFocus();
        }
        else
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                                                       {
                                                                           diagCtrl.HideDialog();
                                                                           SetFocus();
                                                                       }));
        }
    }

    private void SetFocus()
    {
        // Wrapped lets focus move from the last focusable element back around to the first.
        var tRequest = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };
        MoveFocus(tRequest);
    }

    public void SetWinState(WinState state)
    {
        // Requesting the current state or Restored is a no-op: no chrome change, no event and no
        // layout update.
        if (state == WinState || state == WinState.Restored)
        {
            return;
        }

        switch (state)
        {
            // Hides every title-bar control, keeps the window on top and maximizes it over the
            // taskbar, saving the prior WindowState for the way back.
            case WinState.FullScreen:
            {
                _isFullScreenRendered  = true;
                ShowHeader             = true;
                WindowStyle            = WindowStyle.None;
                Topmost                = true;
                ShowCloseButton        = false;
                ShowMinButton          = false;
                ShowMaxResizeButton    = false;
                ShowTitleBar           = false;
                IgnoreTaskbarOnMaximize = true;
                _prevState             = WindowState;
                WindowState            = WindowState.Maximized;

                break;
            }

            case WinState.FullScreenWithResizeButton:
            {
                // Passes through FullScreen first so _prevState and maximization are set. That
                // nested call also sets WinState to FullScreen and raises WinStateChanged once
                // before this state is applied.
                if (WinState != WinState.FullScreen)
                {
                    SetWinState(WinState.FullScreen);
                }

                _isFullScreenRendered = true;
                WindowStyle           = WindowStyle.None;

                var dialogVm = GetDialogVm();
                ShowTitleBar          = false;
                ShowHeader            = false;
                ShowCloseButton       = false;
                ShowMinButton         = false;
                ShowMaxResizeButton   = false;

                var overlayResizeVm = new OverlayResizeVm();
                overlayResizeVm.OnClose += Vm_OnClose;
                // The overlay is shown in a fixed dialog below, and its close command doubles as
                // the dialog's cancel command.
                overlayResizeVm.HideAfter(3);
               
                dialogVm.Content        = overlayResizeVm;
                diagCtrl.ShowDialog(dialogVm);
                IgnoreTaskbarOnMaximize = true;

                dialogVm.CancelCommand = overlayResizeVm.CloseDialogCommand;

                break;
            }

            case WinState.Normal:
            {
                // Saved bounds are only restored when the window was not maximized before full
                // screen; a maximized window gets its state back below instead. Bounds are skipped
                // when no layout has been recorded or applied.
                if (_prevState != WindowState.Maximized && _layoutInfo != null)
                {
                    Top    = _layoutInfo.Screen.Y;
                    Left   = _layoutInfo.Screen.X;
                    Height = _layoutInfo.Height;
                    Width  = _layoutInfo.Width;
                }

                // Runs after the bounds are restored and before the saved WindowState is put back.
                ResetToNormalLayout();

                if (_prevState.HasValue)
                {
                    WindowState = _prevState.Value;
                    _prevState  = null;
                }

                break;
            }
        }

        // WinState is assigned only after the chrome has changed, so WinStateChanged handlers see
        // the finished layout.
        WinState = state;
        if (_resizableScreen != null)
        {
            NextState = _resizableScreen.ResizableStateChain.Find(WinState).NextState.State;
        }

        // Stores the new WinState into the current layout record, if there is one.
        UpdateWinStateInfo();

        WinStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Changes only chrome and flags. It leaves both WinState and WindowState as they are, which
    /// callers handle themselves.
    /// </summary>
    private void ResetToNormalLayout()
    {
        _isFullScreenRendered = false;
        ShowHeader           = true;
        ShowCloseButton      = true;
        ShowMinButton        = true;
        ShowMaxResizeButton  = true;
        ResizeMode           = ResizeMode.CanResize;
        Left                 += 1;
        Left                 -= 1;
        WindowStyle          = WindowStyle.SingleBorderWindow;
        Topmost               = false;
        IgnoreTaskbarOnMaximize = false;
        ShowTitleBar         = true;
    }

    private void shell_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Escape returns from either full-screen state to Normal and has no effect in any other
        // state.
        if (e.Key == Key.Escape)
        {
            if (WinState == WinState.FullScreen)
            {
                SetWinState(WinState.Normal);
            }
            else if (WinState == WinState.FullScreenWithResizeButton)
            {
                SetWinState(WinState.Normal);
            }
        }
    }
    /// <summary>
    /// Does nothing when the hosted content does not implement IPlayerVisibilityController.
    /// </summary>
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
        // While the dialog is visible, every VideoControl inside the container is forced to 1x1.
        // When it hides, setting UnsetValue clears those local sizes so normal layout applies
        // again.
        container.FindVisualChildren<Common.UI.Controls.PlayerControl.VideoControl>()
                 .ToList()
                 .ForEach(v =>
                          {
                              v.SetValue(WidthProperty, diagCtrl.IsVisible ? 1d : DependencyProperty.UnsetValue);
                              v.SetValue(HeightProperty, diagCtrl.IsVisible ? 1d : DependencyProperty.UnsetValue);
                          });
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
    }

    private DialogVm GetDialogVm()
    {
        // A fixed 400 by 200 dialog placed 300 units down from the top, used for the full-screen
        // resize overlay.
        var dialogVm = new DialogVm { Margin = new Thickness(0, 300, 0, 0), Width = 400, Height = 200 };
        return dialogVm;
    }

    private void diagCtrl_VisibilityChanged(bool obj)
    {
        // Tags the event with this window's hash code, the same value set as its UI context on
        // Loaded.
        _eventAggregator.GetEvent<OverlayEvent>().Publish(new OverlayEventContext() { Context = GetHashCode(), State = obj });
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
    /// A null layout is ignored. The rest runs on the application dispatcher because callers may be
    /// on any thread.
    /// </summary>
    public async void AdjustDisplay(LayoutInfo layoutInfo)
    {
        if (layoutInfo == null)
        {
            return;
        }
        var layoutVm = layoutInfo;
        await Application.Current?.Dispatcher?.InvokeAsync(() =>
                                               {
                                                   Left  = layoutVm.Screen.X;
                                                   Top   = layoutVm.Screen.Y;
                                                   Width = layoutVm.Width;
                                                   Height = layoutVm.Height;
                                                   // Stored before SetWinState so that
                                                   // UpdateWinStateInfo writes the new state into this
                                                   // same record. For example, a record with WinState
                                                   // FullScreen and IsMaximized true is moved, switched
                                                   // to full screen, then maximized.
                                                   _layoutInfo = layoutInfo;
                                                   SetWinState(_layoutInfo.WinState);
                                                   if (_layoutInfo.IsMaximized)
                                                   {
                                                       // Already on the dispatcher here, so this Invoke
                                                       // runs inline.
                                                       Dispatcher.Invoke(() =>
                                                                         {
                                                                             WindowState = WindowState.Maximized;
                                                                         });
                                                   }
                                               });
    }

    public LayoutInfo GetLayoutInfo()
    {
        // Returns whatever the view manager holds for this DataContext, or null when no view
        // manager is set.
        return ViewManager?.GetLayoutInfo(DataContext);
    }

    private void MonitorIdNotify_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // A non-numeric parameter makes int.Parse throw. The number is compared with PLC commands
        // in HandlePlcCommand.
        var monitorIdString = e.Parameter.ToString();
        _monitorId       = int.Parse(monitorIdString);
        TxtMonitorId.Text = monitorIdString;
    }

    private void RefreshDialog_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        diagCtrl.Refresh();
    }
    
    private void HandlePlcCommand(FullScreenCommand command)
    {
        // Acts only on commands for this window's monitor and only after a resizable screen has
        // been registered. It then steps the resize chain exactly as Resize_Click does.
        if (command.MonitorNumber == _monitorId && _resizableScreen != null)
        {
            Resize_Click(this, null);
        }
    }

    #region Dispose

    public event Action OnDispose;

    #endregion

    public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper)
    {
        if (floatingVmWrapper != null)
        {
            // The call is forwarded on the UI thread, running inline there and queued from other
            // threads; a null wrapper is ignored.
            if (Dispatcher.CheckAccess())
            {
                FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
            }
            else
            {
                Dispatcher.BeginInvoke((Action)(() =>
                                                FloatingViewContainer.ExecuteCommand(floatingVmWrapper)));
            }
        }
    }

    public void CloseView(FloatingVmWrapper floatingVmWrapper)
    {
    }

    void IShellView.Show()
    {
        base.Show();
    }

    public void SetContext(string context)
    {
    }

    /// <summary>
    /// Exposes the WPF WindowState and StateChanged through the interface.
    /// </summary>
    WindowState INotifyAppResize.WindowState
    {
        get { return base.WindowState; }
        set { base.WindowState = value; }
    }

    event EventHandler INotifyAppResize.StateChanged
    {
        add { base.StateChanged += value; }
        remove { base.StateChanged -= value; }
    }

    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
        // Outside QA mode no automation peer is created, so the window exposes no UI Automation
        // tree.
        if (!AppConfigService.QAModeEnabled)
        {
            return null;
        }

        return base.OnCreateAutomationPeer();
    }

    private void CommandBinding_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
       
    }
}
