/*
 * Hosts the configuration module as a WPF user control. The constructor stores the injected
 * services, attaches the module-activation hook, subscribes to the supported-features stream and
 * builds the resize chain. The stream handler keeps a per-login "loaded" flag: it is set on the
 * first notification while logged in and cleared on logout, when the shared subscription set is
 * also disposed. Routed command handlers toggle the load spinner or reload the overlay, and the
 * page addresses are built from the configured server URL.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.Views
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView : UserControl, IInjectableView, IDetachableView, IResizableScreen, IDialogContainer, IModuleView
    {
        private readonly IGenericService _genericService;
        private readonly ILicenseService _licenseService;
        private readonly ITokenProvider _tokenProvider;
        private readonly IAuthService _authService;
        private readonly IAppConfigService _configService;
        private readonly ISystemLogger _logger;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public int ViewOrder { get; set; } = 3;

        public ConfigView(
            ITokenProvider tokenProvider,
            IAuthService authService,
            IGenericService genericService,
            ILicenseService licenseService,
            IAppConfigService configService,
            IAppVersionHandler appVersionHandler,
            ILoggerFactory loggerFactory)
        {
            _licenseService = licenseService;
            _genericService = genericService;
            _authService = authService;
            _tokenProvider = tokenProvider;
            _configService = configService;
            InitializeComponent();

            this.NotifyActiveModuleWhenVisible();
            _logger = loggerFactory.GetSystemLogger(Modules.ConfigModule);

            // ObserveOn puts the handler on the UI thread, so the flag is only read and written
            // there.
            appVersionHandler.SupportedFeaturesStream.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(v =>
                {
                    // With two notifications while logged in, the first sets the flag and the
                    // second returns early. A logout clears it, so the next logged-in notification
                    // sets it again.
                    if (_authService.IsLoggedIn)
                    {
                        if (_isLoaded)
                        {
                            return;
                        }

                        _isLoaded = true;
                    }
                    else
                    {
                        _isLoaded = false;
                        // A disposed CompositeDisposable stays disposed, and it disposes anything
                        // added to it later at once.
                        _subscriptions?.Dispose();
                    }
                });

            LoadSupportedStates();
            Name = Modules.ConfigModule;
            Loaded += ConfigView_Loaded;
        }

        bool _isLoaded;

        private string _addrDashboard;

        public bool IsStartup { get; set; }

        public Guid UniqueId { get; }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void ConfigView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means the logger is attached only once, even if Loaded fires again
            // when the control re-enters the visual tree.
            Loaded -= ConfigView_Loaded;
            ModuleLoggerBehavior.SetModuleLogger(this, _logger);
        }

        public string Title => Tag?.ToString();

        public bool CanDetach => true;

        public ResizableStateChain ResizableStateChain { get; set; }

        private void ExecuteCommand(string command, string payload)
        {
            // InvokeAsync queues the change on the control's dispatcher, so the spinner is updated
            // on the UI thread whatever thread calls this.
            Dispatcher.InvokeAsync(() => { loadSpinner.ShowSpinner = false; });
        }

        /// <summary>
        /// Each URL is the server URL followed by a fixed route and query, so it is rebuilt from
        /// the current ServerUrl on every read.
        /// </summary>
        public string LicenseUrl => _configService.ServerUrl + @"/#/configuration/system/license_definition?client=thick_client&isHideConfigNav=True";
        public string HomeUrl => _configService.ServerUrl + @"/#/configuration/home/landing?client=thick_client&isHideConfigNav=True";
        public string addrLogin => _configService.ServerUrl + @"/login.html?isHideConfigNav=True";

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        // Using a DependencyProperty as the backing store for ShowHeader.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register("ShowHeader", typeof(bool), typeof(ConfigView), new PropertyMetadata(true));

        /// <summary>
        /// The chain allows two window states, Minimized then Maximized.
        /// </summary>
        private void LoadSupportedStates() =>
            ResizableStateChain = ResizableStateChain.Create(WinState.Minimized).Next(WinState.Maximized)
                .Finish();

        /// <summary>
        /// Explicitly exposes the element's inherited DataContext through the interface.
        /// </summary>
        object IDetachableView.DataContext => DataContext;

        #region Command
        private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A null parameter becomes "None", which fails to parse and leaves the spinner
            // unchanged. "True" or "false" parse case-insensitively and set it.
            if (bool.TryParse(e.Parameter?.ToString() ?? "None", out var showSpinner))
            {
                loadSpinner.ShowSpinner = showSpinner;
            }
        }

        private void OverlayLoadedCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OverlayControl.Reload();
        }
        #endregion Command

        public class Proxy
        {
            public Action<string, string> Action;

            /// <summary>
            /// Forwards the call to the assigned Action, and does nothing while Action is null.
            /// </summary>
            public void ExecuteCommand(string command, string payload)
            {
                Action?.Invoke(command, payload);
            }
        }
    }
}
