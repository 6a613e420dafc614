/*
 * Hosts a CefSharp ChromiumWebBrowser in BrowserContainer and rebuilds it on first load, on each
 * DataContext change after that, and on resize when ReloadOnResize is set. Each rebuild disposes
 * the old browser, its ScriptChannel subscription and any disposable old data context, then
 * creates a new browser and registers its data context with page scripts. When that browser
 * finishes initializing, the control subscribes ScriptChannel, which either runs script calls or
 * tears the browser down, and then loads Url. With NotifyHtmlClick on, page clicks come back as a
 * routed Button.ClickEvent. The control also passes floating-view commands, visibility and close
 * requests to FloatingViewContainer, and shows a Grid overlay during drags that carry no map data.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CefSharp;
using CefSharp.JavascriptBinding;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Model;
using Dravavik.Common.Services;
using Dravavik.Common.UI.ViewModels;
using Rectangle = System.Windows.Shapes.Rectangle;
using UserControl = System.Windows.Controls.UserControl;

namespace Dravavik.Common.UI.Controls;

/// <summary>
/// Interaction logic for MapControl.xaml
/// </summary>
public partial class MapControl : IDisposable, IFloatingViewContainer, IPlayerVisibilityController
{
    /// <summary>
    /// Resolved once in the constructor, then handed to the service as its container and pushed
    /// into the bridge property on first load and on each DataContext change.
    /// </summary>
    private readonly IFloatingViewService _floatingViewService;
    /// <summary>
    /// Holds the ScriptChannel subscription. A new one is made each time a browser initializes, and
    /// it is disposed on every rebuild and in Dispose.
    /// </summary>
    private CompositeDisposable _compositeDisposable;
    /// <summary>
    /// Points at the current browser. After DisposeBrowser it still refers to the disposed
    /// instance, which is why other methods check IsDisposed rather than null.
    /// </summary>
    private ChromiumWebBrowser _browser;
    /// <summary>
    /// Lets only the first Loaded build the browser, and keeps DataContext changes that arrive
    /// before that first load from building one.
    /// </summary>
    private bool _isLoaded;

    /// <summary>
    /// One handler instance shared by every browser this control creates.
    /// </summary>
    private readonly LifeSpanHandler _lifeSpanHandler = new();

    #region DependencyProperty

    /// <summary>
    /// Item1 is either "UnRegister" or the name of a script function, and Item2 holds that
    /// function's arguments.
    /// </summary>
    public static readonly DependencyProperty ScriptChannelProperty =
        DependencyProperty.Register("ScriptChannel", typeof(IObservable<Tuple<string, object[]>>),
            typeof(MapControl), new PropertyMetadata(null));

    public static readonly DependencyProperty ShowHeaderProperty =
        DependencyProperty.Register("ShowHeader", typeof(bool),
            typeof(MapControl), new PropertyMetadata(true));

    public IObservable<Tuple<string, object[]>> ScriptChannel
    {
        get => (IObservable<Tuple<string, object[]>>)GetValue(ScriptChannelProperty);
        set => SetValue(ScriptChannelProperty, value);
    }

    public bool ShowHeader
    {
        get => (bool)GetValue(ShowHeaderProperty);
        set => SetValue(ShowHeaderProperty, value);
    }


    /// <summary>
    /// Read only when a new browser finishes initializing. There is no change callback, so setting
    /// it later takes effect only at the next rebuild.
    /// </summary>
    public static readonly DependencyProperty UrlProperty =
        DependencyProperty.Register("Url", typeof(string),
            typeof(MapControl), new PropertyMetadata(default(string)));

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    /// <summary>
    /// Read in both CreateBrowser and DisposeBrowser, so the click handlers are attached and
    /// detached according to the value at each of those moments.
    /// </summary>
    public static readonly DependencyProperty NotifyHtmlClickProperty =
        DependencyProperty.Register(nameof(NotifyHtmlClick),
            typeof(bool),
            typeof(MapControl),
            new PropertyMetadata(default(bool)));

    public bool NotifyHtmlClick
    {
        get => (bool)GetValue(NotifyHtmlClickProperty);
        set => SetValue(NotifyHtmlClickProperty, value);
    }

    /// <summary>
    /// When true, every size change after the browser has initialized recreates the browser.
    /// </summary>
    public static readonly DependencyProperty ReloadOnResizeProperty =
        DependencyProperty.Register(nameof(ReloadOnResize),
            typeof(bool),
            typeof(MapControl),
            new PropertyMetadata(true));


    public bool ReloadOnResize
    {
        get => (bool)GetValue(ReloadOnResizeProperty);
        set => SetValue(ReloadOnResizeProperty, value);
    }
    #endregion

    /// <summary>
    /// Resolves the service from Prism's global container, so that container must be set up before
    /// this control is constructed.
    /// </summary>
    public MapControl()
    {
        InitializeComponent();
        MouseDoubleClick += MapControl_MouseDoubleClick;
        DataContextChanged += MapControl_DataContextChanged;
        Loaded += MapControl_Loaded;
        _floatingViewService = ContainerLocator.Container.Resolve<IFloatingViewService>();
        SizeChanged += MapControl_SizeChanged;
    }

    /// <summary>
    /// Size changes before the first browser has initialized, such as during initial layout, do not
    /// trigger a rebuild.
    /// </summary>
    private void MapControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if ((_browser?.IsBrowserInitialized ?? false) && !_browser.IsDisposed)
        {
            if (ReloadOnResize)
            {
                LoadBrowser();
            }
        }
    }

    /// <summary>
    /// Double-clicking an Image tags it with the MapControl type. Double-clicking a Grid calls
    /// CloseView with null.
    /// </summary>
    private void MapControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is FrameworkElement source)
        {
            if (source is System.Windows.Controls.Image)
            {
                source.Tag = typeof(MapControl);
            }
            else if (source is System.Windows.Controls.Grid)
            {
                this.CloseView(null);
            }
        }
    }

    private void MapControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (_isLoaded == false)
        {
            LoadBrowser();
            // Sets the bridge property before registering this control as the service's container.
            IFloatingViewService = _floatingViewService;
            this._floatingViewService.SetContainer(this);
            _isLoaded = true;
        }
    }

    static MapControl()
    {
        // Shares the behavior's property so it can be set directly on this control, as the
        // property below does.
        FloatingViewBridgeBehavior.IFloatingViewServiceProperty.AddOwner(typeof(MapControl));
    }

    public IFloatingViewService IFloatingViewService
    {
        get => (IFloatingViewService)GetValue(FloatingViewBridgeBehavior.IFloatingViewServiceProperty);
        set => SetValue(FloatingViewBridgeBehavior.IFloatingViewServiceProperty, value);
    }

    /// <summary>
    /// After the first load, the bridge property is rebound OneWayToSource to the new data context.
    /// Assigning the service afterwards then writes it into that view model's IFloatingViewService
    /// through the binding.
    /// </summary>
    private void MapControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_isLoaded)
        {
            BindingOperations.ClearBinding(this, FloatingViewBridgeBehavior.IFloatingViewServiceProperty);
            Binding binding = new Binding() { Source = e.NewValue, Path = new PropertyPath("IFloatingViewService"), Mode = BindingMode.OneWayToSource };
            SetBinding(FloatingViewBridgeBehavior.IFloatingViewServiceProperty, binding);
            IFloatingViewService = _floatingViewService;
            // A data context that does not implement IDisposable becomes null here, and
            // LoadBrowser skips it.
            LoadBrowser((e.OldValue as IDisposable)!);
        }
    }

    /// <summary>
    /// The old browser is torn down before the old data context and subscription are disposed. The
    /// new subscription is made only later, in Browser_IsBrowserInitializedChanged.
    /// </summary>
    private void LoadBrowser(IDisposable disposable = null)
    {
        DisposeBrowser();
        if (disposable != null)
        {
            disposable.Dispose();
        }
        _compositeDisposable?.Dispose();

        _browser = CreateBrowser();
        this.BrowserContainer.Children.Add(_browser);
        RegisterCallback();
    }

    private ChromiumWebBrowser CreateBrowser()
    {
        ChromiumWebBrowser browser = new ChromiumWebBrowser();
        browser.ClipToBounds = true;
        browser.DragEnter += Browser_DragEnter;
        browser.DragLeave += Browser_DragLeave;

        browser.LifeSpanHandler = _lifeSpanHandler;
        // Lets registered objects reach page scripts without the page having to bind them first.
        browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
        browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
        if (NotifyHtmlClick)
        {
            browser.JavascriptMessageReceived += Browser_JavascriptMessageReceived;
            browser.FrameLoadEnd += Browser_FrameLoadEnd;
        }

        return browser;
    }

    /// <summary>
    /// After each main-frame load, adds a document click listener that posts the outerHTML of the
    /// clicked element's parent back to the host.
    /// </summary>
    private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
    {
        if (e.Frame.IsMain && !_browser.IsDisposed)
        {
            _browser.ExecuteScriptAsync(@"
                    document.addEventListener('click', function(e) {
                        var parent = e.target.parentElement;
                        CefSharp.PostMessage(parent.outerHTML);
                    }, false);
                ");
        }
    }

    /// <summary>
    /// The message text is not passed on. Any non-null message raises Button.ClickEvent from this
    /// control, posted to the dispatcher because CefSharp raises this event off the UI thread.
    /// </summary>
    private void Browser_JavascriptMessageReceived(object sender, JavascriptMessageReceivedEventArgs e)
    {
        if (e.Message == null)
        {
            return;
        }
        Dispatcher.BeginInvoke(() =>
        {
            this.RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = System.Windows.Controls.Button.ClickEvent
            });
        });
    }

    /// <summary>
    /// Detaches each handler CreateBrowser attached, unregisters the script objects, then disposes
    /// the browser and empties the container.
    /// </summary>
    private void DisposeBrowser()
    {
        if (_browser != null)
        {
            _browser.DragEnter -= Browser_DragEnter;
            _browser.DragLeave -= Browser_DragLeave;
            _browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
            _browser.LifeSpanHandler = null;
            if (NotifyHtmlClick)
            {
                _browser.JavascriptMessageReceived -= Browser_JavascriptMessageReceived;
                _browser.FrameLoadEnd -= Browser_FrameLoadEnd;
            }

            _browser.JavascriptObjectRepository?.UnRegisterAll();
            _browser.Dispose();
            this.BrowserContainer.Children.Clear();
        }
    }

    private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_browser.IsDisposed == false && _browser.IsBrowserInitialized)
        {
            // Subscribes before calling Load, so messages pushed while the page loads are not
            // missed by the subscription.
            SubscribeChannels();
            if (string.IsNullOrWhiteSpace(Url) == false)
            {
                _browser.Load(Url);
            }
        }
    }

    /// <summary>
    /// Runs after the browser has been added to BrowserContainer, so its DataContext can be the one
    /// inherited from this control. The object is registered under its ToString(); a type that does
    /// not override ToString registers under its full type name.
    /// </summary>
    private void RegisterCallback()
    {
        var dataContext = _browser.DataContext;
        if (dataContext != null)
        {
            _browser.JavascriptObjectRepository.Register(dataContext.ToString(), dataContext,
                BindingOptions.DefaultBinder);
        }
    }


    /// <summary>
    /// The empty catch keeps one failing message from ending the subscription.
    /// </summary>
    private void SubscribeChannels()
    {
        _compositeDisposable = new CompositeDisposable();
        var disposable = ScriptChannel?.ObserveOn(SynchronizationContext.Current) // the UI thread's context (Rx's DispatcherScheduler is not in its net10.0-windows build)
            .Subscribe(v =>
            {
                try
                {
                    // ("UnRegister", anything) disposes the browser but keeps the subscription.
                    // ("setZoom", new object[] { 5 }) runs setZoom(5) in the page if the browser
                    // is still alive.
                    if (v.Item1 == "UnRegister")
                    {
                        DisposeBrowser();
                    }
                    else
                    {
                        if (_browser.IsDisposed == false)
                        {
                            _browser.ExecuteScriptAsync(v.Item1, v.Item2);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        if (disposable != null)
        {
            _compositeDisposable.Add(disposable);
        }
    }

    /// <summary>
    /// Returns 1 for any non-null level. A null level throws inside ToLowerInvariant, the catch
    /// turns that into 0.
    /// </summary>
    public int WebLog(string logMsg, string logLevel)
    {
        try
        {
            switch (logLevel.ToLowerInvariant())
            {
                case "error":
                    break;
                case "warn":
                    break;
                case "info":
                    break;
                case "debug":
                    break;
                default:
                    break;
            }
            return 1;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// Raised by Dispose after the browser and subscription are disposed and before
    /// FloatingViewContainer is.
    /// </summary>
    public event Action OnDispose;

    #region html drag and drop

    /// <summary>
    /// A drag counts as intended for the map when it carries a non-blank string that deserializes
    /// into a non-null MapDragModel; text that is not valid JSON does not count.
    /// </summary>
    private bool IsIntendedForMap(DragEventArgs e)
    {
        // "{}" gives a non-null MapDragModel and returns true, "null" gives null and returns
        // false, and "abc" throws a JsonException and returns false.
        if (e.Data.GetDataPresent(typeof(string)) && e.Data.GetData(typeof(string)) is string dataString)
        {
            if (string.IsNullOrWhiteSpace(dataString) == false)
            {
                try
                {
                    return JsonConvert.DeserializeObject<MapDragModel>(dataString) != null;
                }
                catch (JsonException)
                {
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The overlay appears only for drags without map data, so map drags reach the page. Leaving,
    /// dropping or moving the mouse out hides it again.
    /// </summary>
    private void Browser_DragEnter(object sender, DragEventArgs e)
    {
        if (IsIntendedForMap(e))
        {
            return;
        }
        Grid.Visibility = Visibility.Visible;
    }


    private void Browser_DragLeave(object sender, DragEventArgs e)
    {
        Grid.Visibility = Visibility.Hidden;
    }

    private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        Grid.Visibility = Visibility.Hidden;
    }

    private void Grid_Drop(object sender, DragEventArgs e)
    {
        Grid.Visibility = Visibility.Hidden;
    }

    private void Grid_OnPreviewDragLeave(object sender, DragEventArgs e)
    {
        Grid.Visibility = Visibility.Hidden;
    }

    #endregion

    private void FloatingViewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // A parameter that is not a FloatingVmWrapper becomes null and is ignored.
        ExecuteCommand(e.Parameter as FloatingVmWrapper);
    }

    public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper)
    {
        if (floatingVmWrapper != null)
        {
            // Runs immediately on the UI thread. From other threads it is queued with BeginInvoke,
            // so the call returns before the command runs.
            if (Dispatcher.CheckAccess())
            {
                this.FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
            }
            else
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
                });
            }
        }
    }

    private void RefreshFloatingView()
    {
        // Removing and re-adding the first child of gridC makes it reattach. With no children, the
        // indexer throws.
        var gridChild = this.gridC.Children[0];
        this.gridC.Children.Clear();
        this.gridC.Children.Add(gridChild);
    }

    public void Dispose()
    {
        IFloatingViewService = null;
        // Unhooked before DataContext is cleared, so clearing it does not trigger a browser
        // rebuild.
        DataContextChanged -= MapControl_DataContextChanged;
        DataContext = null;
        _browser?.Dispose();
        _compositeDisposable?.Dispose();
        BrowserContainer.Children.Clear();
        OnDispose?.Invoke();
        if (_browser != null)
        {
            _browser.DataContext = null;
        }
        _browser = null;
        FloatingViewContainer.Dispose();
    }


    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
        // Outside QA mode no automation peer is created, so UI automation does not see this
        // control.
        return AppConfigService.QAModeEnabled ? base.OnCreateAutomationPeer() : null;
    }

    #region IPlayerVisibilityController

    public void ShowPlayers()
    {
        this.FloatingViewContainer.Visibility = Visibility.Visible;
    }

    public void HidePlayers()
    {
        this.FloatingViewContainer.Visibility = Visibility.Hidden;
    }

    public void CloseView(FloatingVmWrapper floatingVmWrapper)
    {
        this.FloatingViewContainer.CloseView(floatingVmWrapper);
    }

    public void SetContext(string context)
    {
    }

    #endregion
}
