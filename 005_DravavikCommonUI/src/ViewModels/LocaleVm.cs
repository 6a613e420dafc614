using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Model;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Base of the application's view models: localized text, the shared services, login and logout
/// hooks, the progress spinner, dialogs and floating windows.
/// </summary>
public class LocaleVm : BindableBase, IDisposable
{
    protected ILocaleService _localeService = Resolve<ILocaleService>();
    protected IAuthService _authService = Resolve<IAuthService>();
    protected IAuthZService _authZService = Resolve<IAuthZService>();
    protected INotificationService _notificationService = Resolve<INotificationService>();
    protected ILoggerFactory _loggerFactory = Resolve<ILoggerFactory>();

    private readonly CompositeDisposable _baseSubscriptions = new CompositeDisposable();
    private IDialogService _dialogService;

    /// <summary>
    /// The registered service, or null where the program registers none (the Mini registers no
    /// server status notifier) or before the container exists.
    /// </summary>
    protected internal static T Resolve<T>(string name = null) where T : class
    {
        try
        {
            return name == null ? ContainerLocator.Container?.Resolve<T>() : ContainerLocator.Container?.Resolve<T>(name);
        }
        catch (Unity.ResolutionFailedException)
        {
            return null;
        }
    }

    #region Properties

    private bool _showSpinner;
    public bool ShowSpinner
    {
        get => _showSpinner;
        set => SetProperty(ref _showSpinner, value);
    }

    private bool _isEnabled = true;
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value, OnEnabledChanged);
    }

    private bool _isHidden;
    public bool IsHidden
    {
        get => _isHidden;
        set => SetProperty(ref _isHidden, value, OnIsHiddenChange);
    }

    private object _tag;
    public object Tag
    {
        get => _tag;
        set => SetProperty(ref _tag, value, OnTagChanged);
    }

    private RunContext _runContext;
    public RunContext RunContext
    {
        get => _runContext;
        set => SetProperty(ref _runContext, value, OnRunContextChanged);
    }

    public bool IsDisposed { get; set; }

    /// <summary>
    /// The date and time patterns of the current culture (the user's date and time settings).
    /// </summary>
    public string SystemDateFormat => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
    public string SystemTimeFormat => CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
    public virtual string DateTimeFormat => $"{SystemDateFormat} {SystemTimeFormat}";

    /// <summary>
    /// The floating-view context this view model shows its windows in.
    /// </summary>
    public string Context { get; set; }

    /// <summary>
    /// Set by the view managers for view models they create per view: those are disposed at
    /// logout instead of being reset.
    /// </summary>
    public bool DisposeOnLogout { get; set; }

    /// <summary>
    /// Pushed in by a view that hosts its own floating views (MapControl); null means the
    /// application's shell hosts them.
    /// </summary>
    public IFloatingViewService IFloatingViewService { get; set; }

    #endregion

    #region Locale, login and authorization

    /// <summary>
    /// Refreshes every binding when the culture changes, so localized text follows it.
    /// </summary>
    protected void SubscribeLocaleChange()
    {
        if (_localeService == null) return;
        _baseSubscriptions.Add(_localeService.CultureInfoStream.Subscribe(_ => RaisePropertyChanged(string.Empty)));
    }

    /// <summary>
    /// Starts OnLogin and OnLogout. Logged-out states before the first login are skipped, so a
    /// view model created at start-up gets no OnLogout before it was ever logged in.
    /// </summary>
    protected void Init()
    {
        if (_authService == null) return;
        _baseSubscriptions.Add(_authService.LoginStatusStream
            .DistinctUntilChanged()
            .SkipWhile(v => !v)
            .Subscribe(v =>
            {
                if (v) OnLogin();
                else OnLogout();
            }));
    }

    protected virtual void OnLogin() { }

    protected virtual void OnLogout() { }

    /// <summary>
    /// Emits whenever the user's permissions are (re)loaded; the last state is replayed.
    /// </summary>
    protected IObservable<bool> GetAuthZStream() => _authZService?.UpdateStream ?? Observable.Empty<bool>();

    /// <summary>
    /// Emits the application server's reachability whenever it changes.
    /// </summary>
    protected IObservable<bool> GetAppServerStatus() => Resolve<IServerStatusNotifier>()?.ServerStatus ?? Observable.Empty<bool>();

    #endregion

    #region Spinner

    public void ShowProgressSpinner() => ShowSpinner = true;

    /// <summary>
    /// Hides the spinner, after <paramref name="delay"/> milliseconds when one is given.
    /// </summary>
    public async void HideProgressSpinner(int delay = 0)
    {
        if (delay > 0)
        {
            await Task.Delay(delay);
        }
        ShowSpinner = false;
    }

    #endregion

    #region Dialogs and floating windows

    protected void ShowDialog(DialogVm dialogVm) => (_dialogService ??= Resolve<IDialogService>())?.ShowDialog(dialogVm);

    protected void HideDialog(DialogVm dialogVm = null) => (_dialogService ??= Resolve<IDialogService>())?.HideDialog(dialogVm);

    /// <summary>
    /// Shows <paramref name="floatingVm"/> in the hosting view's floating view container, or in the
    /// shell's when no view pushed one in. A modal window blocks the clicks on the view beneath it.
    /// </summary>
    public FloatingVmWrapper ShowFloatingWindow(FloatingVm floatingVm, bool isModal)
    {
        var wrapper = new FloatingVmWrapper(floatingVm) { IsModal = isModal };
        (IFloatingViewService ?? Resolve<IFloatingViewService>())?.ExecuteCommand(wrapper);
        return wrapper;
    }

    public void DisposeFloatingWindow(FloatingVm floatingVm)
    {
        if (floatingVm == null) return;
        (IFloatingViewService ?? Resolve<IFloatingViewService>())?.CloseView(new FloatingVmWrapper(floatingVm));
    }

    #endregion

    #region Change hooks

    protected virtual void OnEnabledChanged() { }

    protected virtual void OnIsHiddenChange() { }

    protected virtual void OnTagChanged() { }

    protected virtual void OnRunContextChanged() { }

    #endregion

    public virtual void Dispose()
    {
        IsDisposed = true;
        _baseSubscriptions.Dispose();
    }
}
