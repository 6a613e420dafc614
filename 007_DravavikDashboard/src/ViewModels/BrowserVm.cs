/*
 * Base view model for the dashboard tab. It logs tab clicks, follows the authorization and
 * application-server status streams, and marks the first instance as master. It detaches the view
 * through the injected view manager when permitted. Each navigation into the view sets the
 * dashboard as the selected master module (on the master instance) and republishes the audit
 * parent id.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation.Regions;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Enums;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Services;

namespace Dravavik.Dashboard.ViewModels;

public class BrowserVm : ModuleVmBase , INavigationAware , IRegionAware
{
    protected readonly bool _isMasterVm;
    /// <summary>
    /// Static, so one flag is shared by every BrowserVm and subclass instance. The first instance
    /// constructed claims master status, and nothing in this class clears the flag, so every later
    /// instance stays non-master.
    /// </summary>
    private static bool _isMasterVmGlobalFlag = false;
    private bool _allowDetachWindow;
    public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> DetachViewCommand { get; private set; }
    /// <summary>
    /// Unity sets this by property injection after construction, so it cannot be used inside the
    /// constructor.
    /// </summary>
    [Dependency(Constants.DashboardConstants.DashboardViewManager)]
    public IViewManager ViewManager { get; set; }
    
    public BrowserVm(IDashboardNotificationService dashboardNotificationService)
    {
        _auditLogger.Register("Dashboard");
        DetachViewCommand = new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(DetachView);
        GetAuthZStream().Subscribe(ValidateAuthZ);
        GetAppServerStatus().Subscribe(NotifyAppServerStatus);

        if (!_isMasterVmGlobalFlag)
        {
            _isMasterVmGlobalFlag = true;
            this._isMasterVm = true;
        }
        dashboardNotificationService.DashboardEvents.Subscribe(v => ErrowWarningInfo = v);
    }
    public ICommand ClosingViewCommand => _closingViewCommand ?? (_closingViewCommand = new DelegateCommand(ExecuteClosingViewCommand));
    private ICommand _closingViewCommand;

    private void ExecuteClosingViewCommand()
    {
        Dispose();
    }
    private void ValidateAuthZ(bool state)
    {
        // The pushed value is ignored; visibility and detach permission are read from the service
        // each time the stream emits.
        IsVisible = _authZService.AllowDashboard;
        _allowDetachWindow = _authZService.AllowDetachWindow;
    }
    private void NotifyAppServerStatus(bool state)
    {
        IsEnabled = state;
    }

    protected override async void ExecuteTabClickedCommand()
    {
        // Only cancellation of the audit write is swallowed. The selected module is set before the
        // await, so it still changes when logging is cancelled.
        try
        {
            if (_isMasterVm)
            {
                GlobalState.SelectedMasterModule = ModuleNames.DashboardModule;
            }

            await _auditLogger.Log("Dashboard", nameof(EventType.Dashboard), nameof(EventAction.Click), "Clicked to: Dashboard");
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
        }
    }

    private string _url;

    public string Url
    {
        get => _url;
        set => SetProperty(ref _url, value);
    }

    private string _auditId;

    public string AuditId
    {
        get => _auditId;
        set => SetProperty(ref _auditId, value);
    }

    private void DetachView(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
    {
        // Depends on the last authorization update; until one arrives the field is false and the
        // command does nothing.
        if (!_allowDetachWindow)
        {
            return;
        }
        ViewManager.Detach(RegionNames.DashboardView);
    }
    
    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
        if (_isMasterVm)
        {
            GlobalState.SelectedMasterModule = ModuleNames.DashboardModule;
        }

        NotifyAuditId();
    }

    private void NotifyAuditId()
    {
        // Clearing the id first makes SetProperty raise a change even when the new id equals the
        // old one, so bindings refresh on every navigation.
        AuditId = null;
        AuditId = (_auditLogger as DashboardAuditLogger)?.GetAuditParentId();
    }
    
    /// <summary>
    /// Returning true makes the region reuse this instance for every navigation request.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
}
