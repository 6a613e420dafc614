/*
 * Hosts the dashboard pages and selects which one is shown. When authorization is granted it
 * builds the permitted pages, sorts them by Order, gives each the shared RunContext, then selects
 * Home on the UI dispatcher. Navigation requests come either from region parameters or from pages
 * through RunContext, and both end in SelectContentVm, matched by ContentType. It also turns
 * license info into a countdown text. On close it disposes the pages, RunContext and its
 * subscriptions.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Navigation.Regions;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Model;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Services;

namespace Dravavik.Dashboard.ViewModels;

public class DashboardVm : BrowserVm
{
    public DashboardVm(ILicenseService licenseService,
        IDashboardNotificationService dashboardNotificationService,
        IDashboardModuleService dashboardModuleService, 
        IActivityMappingService activityMappingService) : base(dashboardNotificationService)
    {
        _disposables.Add(licenseService.LicenseInfoStream.Subscribe(v =>
         {
             if (v != null)
             {
                // Ceiling rounds partial days up: 2.3 days left gives 3. Half a day past expiry
                // gives Ceiling(-0.5) = 0, so "0" days left is still shown. A missing date becomes
                // DateTime.MinValue, which gives a large negative count and clears the warning.
                int daysToExpired = (int)Math.Ceiling((v.ExpirationDate.GetValueOrDefault() - DateTime.Now).TotalDays);
                LicenseWarning = daysToExpired >= 0 && v.State == Common.Models.App.State.Valid 
                   ? $"{_localeService.GetLocaleString("license")} {daysToExpired} {_localeService.GetLocaleString("days_left")}"
                   : "";
             }
         }));
        
        RunContext = new RunContext();

        // Any page that shares this RunContext can push a request carrying a ContentType parameter
        // to switch the selected page.
        RunContext.NavigationRequestStream.Subscribe((v) =>
        {
            ContentType? type = v.GetValue<ContentType?>("ContentType");
            Navigate(type);
        });
        _disposables.Add(GetAuthZStream().Subscribe(s =>
        {
            if (s)
            {
                // Each grant resolves new page instances, because the pages are registered
                // transiently.
                ContentVms = GetContentVms().OrderBy(v => v.Order).ToList();
                ContentVms.ForEach(v => v.RunContext = RunContext);
                // Deferred to the dispatcher so Home is selected after the new list is set. If
                // there is no current Application, no page is selected.
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    Navigate(ContentType.Home);
                });
            }
        }));
        Init();
    }

    private ContentVm _selectedContentVm;

    public ContentVm SelectedContentVm
    {
        get => _selectedContentVm;
        set => SetProperty(ref _selectedContentVm, value);
    }

    public ICommand SelectContentCommand => _selectContentCommand ?? (_selectContentCommand = new DelegateCommand<ContentVm>(SelectContentVm)); 
    private ICommand _selectContentCommand;

    /// <summary>
    /// A null page clears the selection. The page left is deselected (its unload hook runs), so it
    /// loads again when picked again. IsSelected is set after the assignment, so the page's load
    /// hook runs once it is already the selected page.
    /// </summary>
    private void SelectContentVm(ContentVm contentVm)
    {
        if (SelectedContentVm != null && SelectedContentVm != contentVm)
        {
            SelectedContentVm.IsSelected = false;
        }
        SelectedContentVm = contentVm;
        if (contentVm != null)
        {
            SelectedContentVm.IsSelected = true;
        }
    }

    public ICommand ClosingViewCommand => _closingViewCommand ?? (_closingViewCommand = new DelegateCommand<string?>(ExecuteClosingViewCommand));
    private ICommand _closingViewCommand;

    /// <summary>
    /// The string parameter is not read; closing always disposes the view model, as the base
    /// command does.
    /// </summary>
    private void ExecuteClosingViewCommand(string? preserveState)
    {
        Dispose();
    }

    private List<ContentVm> _contentVms;
    public List<ContentVm> ContentVms
    {
        get => _contentVms;
        set => SetProperty(ref _contentVms, value);
    }

    private bool _isCompact;
    public bool IsCompact
    {
        get => _isCompact;
        set => SetProperty(ref _isCompact, value, OnIsCompactChanged);
    }

    private void OnIsCompactChanged()
    {
        ContentVms.ForEach(v => v.IsCompact = IsCompact);
    }
    
    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    /// <summary>
    /// This placeholder text stays until the license stream delivers a non-null value.
    /// </summary>
    private string _licenseWarning = "License will expire in 25 days";

    public string LicenseWarning
    {
        get => _licenseWarning;
        set => SetProperty(ref _licenseWarning, value);
    }

    /// <summary>
    /// Pages are disposed before the base; RunContext and the subscriptions are disposed after it.
    /// </summary>
    public override void Dispose()
    {
        ContentVms?.ForEach(v => v.Dispose());
        base.Dispose();
        RunContext?.Dispose();
        _disposables.Dispose();
    }
    private List<ContentVm> GetContentVms()
    {
        // Home is always included, and each other page is added only when its permission is set.
        // Insertion order does not matter, because the caller sorts by Order.
        List<ContentVm> contentVms = new(){ ContainerLocator.Container.Resolve<ContentVm>("HomeVm"),};
        if (_authZService.AllowDashboardApplicationServer)
        {
            contentVms.Add(ContainerLocator.Container.Resolve<ContentVm>("AppServerVm"));
        }
        if (_authZService.AllowDashboardCameras)
        {
            ContentVm deviceVm = ContainerLocator.Container.Resolve<ContentVm>("DeviceVm");
            // Only the device and security pages inherit master status, and it is copied once, at
            // creation.
            deviceVm.IsMasterVm = _isMasterVm;
            contentVms.Add(deviceVm);
        }
        if (_authZService.AllowDashboardCyberSecurity)
        {
            ContentVm securityVm = ContainerLocator.Container.Resolve<ContentVm>("SecurityVm");
            securityVm.IsMasterVm = _isMasterVm;
            contentVms.Add(securityVm);
        }
        if (_authZService.AllowDashboardInternetGateways)
        {
            contentVms.Add(ContainerLocator.Container.Resolve<ContentVm>("GatewayVm"));
        }       
        if (_authZService.AllowDashboardRecordingServers)
        {
            contentVms.Add(ContainerLocator.Container.Resolve<ContentVm>("NvrVm"));
        }
        if (_authZService.AllowDashboardActivityMapping)
        {
            contentVms.Add(ContainerLocator.Container.Resolve<ContentVm>("ActivityMappingVm"));
        }

        return contentVms; 
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);
        ContentType? type = navigationContext.Parameters.GetValue<ContentType?>("ContentType");
        Navigate(type);
    }

    private void Navigate(ContentType? contentType)
    {
        // A null type is ignored. A type with no matching page, such as one the user is not
        // permitted, selects null and so clears the current page.
        if (contentType.HasValue)
        {
            SelectContentVm(ContentVms.FirstOrDefault(v=> v.ContentType == contentType));
        }
    }

    protected override void OnLogout()
    {
        // Selection is cleared before the pages are disposed and the list is emptied. The list is
        // rebuilt on the next authorization grant.
        SelectedContentVm = null;
        base.OnLogout();
        ContentVms?.ForEach(v=> v.Dispose());
        ContentVms?.Clear();
    }
}
