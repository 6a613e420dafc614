/*
 * Shows devices that still use default passwords as a filtered, paged list and derives an overall
 * Status from those rows. The constructor subscribes to the authorization stream, which gates
 * navigation. It starts an asynchronous load of the default-password users, subscribes to security
 * health notifications, and builds a paged view over the alert list. Each notification rebuilds
 * the alert list on the UI dispatcher, hands it to the pager, reapplies paging and filtering, and
 * then recomputes Status. Clearing a row removes it locally and also asks the dashboard service to
 * remove it. Dispose ends both subscriptions.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health;

internal class DeviceDetailsVm : BaseVm
{
    /// <summary>
    /// Number of rows per page handed to the pager.
    /// </summary>
    private const int PageRowCount = 10;
    private readonly IDashboardService _dashboardService;
    private readonly INavigationService _navigationService;
    private readonly IDashboardNotificationService _dashboardNotificationService;
    private readonly IResourceService _resourceService;
    private ICollectionView _deviceDefaultPasswordAlertCollectionView;
    private DelegateCommand _clearCommand;
    private bool _allowNavigateToDevices;
    private PagedCollectionViewVisitor<DeviceDefaultPaswordAlert> _pagedCollectionViewVisitor;
    private int _currentPage;
    private int _totalPages;
    private DelegateCommand<int?> _gotoPageCommand;
    /// <summary>
    /// Collects the authorization and notification subscriptions so that Dispose can end them
    /// together.
    /// </summary>
    private CompositeDisposable _compositeDisposable = new CompositeDisposable();
    /// <summary>
    /// Backing rows for the pager; ProcessNotification replaces the list as a whole, and clearing a
    /// row edits it in place. It starts empty, so the constructor's UpdateStatus yields an empty
    /// Status.
    /// </summary>
    private List<DeviceDefaultPaswordAlert> _deviceDefaultPasswordAlertList = new List<DeviceDefaultPaswordAlert>();

    public DeviceDetailsVm(IDashboardNotificationService dashboardNotificationService, IDashboardService dashboardService, INavigationService navigationService, IResourceService resourceService)
    {
        Header = "Devices";
        IconKey = "M27 8.5c0 .67-.55 1.214-1.227 1.214h-6.137a1.23 1.23 0 0 1-1.02-.54l-1.064-1.58-2.889 8.574A1.226 1.226 0 0 1 13.5 17h-.047a1.224 1.224 0 0 1-1.143-.92L9.649 5.554l-1.122 3.33c-.167.496-.635.83-1.163.83H1.227A1.22 1.22 0 0 1 0 8.5c0-.67.55-1.214 1.227-1.214H6.48L8.655.829a1.23 1.23 0 0 1 2.354.09l2.66 10.526 2.35-6.973a1.23 1.23 0 0 1 2.184-.29l2.09 3.103h5.48A1.22 1.22 0 0 1 27 8.499";
        _dashboardService = dashboardService;
        _navigationService = navigationService;
        _dashboardNotificationService = dashboardNotificationService;
        _resourceService = resourceService;
        // ValidateAuthZ ignores the pushed value and reads AllowNetworkDevices each time, so the
        // navigation flag follows the latest authorization state.
        _compositeDisposable.Add(GetAuthZStream().Subscribe(ValidateAuthZ));
        LoadHealthUser();
        _compositeDisposable.Add(_dashboardNotificationService.SubscribeHealthStatus(ResourceCategory.Security).Subscribe(ProcessNotification));
        // IsValid is the per-row filter, and OnPageChanged receives the page counts whenever the
        // pager recalculates.
        _pagedCollectionViewVisitor = new PagedCollectionViewVisitor<DeviceDefaultPaswordAlert>(_deviceDefaultPasswordAlertList, IsValid, PageRowCount, OnPageChanged);
        DeviceDefaultPasswordAlertCollectionView = _pagedCollectionViewVisitor.CollectionView;
        GotoPageCommand = _pagedCollectionViewVisitor.GotoPageCommand;
        UpdateStatus();
    }

    /// <summary>
    /// Pager callback that copies the total and current page numbers into bindable properties for
    /// the view.
    /// </summary>
    private void OnPageChanged(int totalPage, int currentPage)
    {
        TotalPages = totalPage;
        CurrentPage = currentPage;
    }

    public int CurrentPage
    {
        get => _currentPage;
        set => SetProperty(ref _currentPage, value);
    }

    public int TotalPages
    {
        get => _totalPages;
        set => SetProperty(ref _totalPages, value);
    }

    public DelegateCommand<int?> GotoPageCommand
    {
        get => _gotoPageCommand;
        set => SetProperty(ref _gotoPageCommand, value);
    }

    private void ValidateAuthZ(bool v) => _allowNavigateToDevices = _authZService.AllowNetworkDevices;

    /// <summary>
    /// A new filter text re-runs the pager's filter through MarkAndApply, which queues the work on
    /// the dispatcher.
    /// </summary>
    protected override void OnFilterTextChange() => MarkAndApply();

    public ICollectionView DeviceDefaultPasswordAlertCollectionView
    {
        get => _deviceDefaultPasswordAlertCollectionView;
        set => SetProperty(ref _deviceDefaultPasswordAlertCollectionView, value);
    }

    /// <summary>
    /// Sets FilterText to empty, which makes IsValid accept every row.
    /// </summary>
    public DelegateCommand ClearFilterTextCommand => _clearCommand ?? (_clearCommand = new DelegateCommand(() => FilterText = string.Empty));

    #region DefaultPassDevices

    private ObservableCollection<DefaultPassDevice> _defaultPassDevices;
    public ObservableCollection<DefaultPassDevice> DefaultPassDevices
    {
        get => _defaultPassDevices;
        set => SetProperty(ref _defaultPassDevices, value);
    }

    #endregion DefaultPassDevices

    #region DefaultUsers

    private ObservableCollection<DefaultUserPass> _defaultUsers;
    public ObservableCollection<DefaultUserPass> DefaultUsers
    {
        get => _defaultUsers;
        set => SetProperty(ref _defaultUsers, value);
    }

    /// <summary>
    /// Fetches the default-password user summary once; a null result leaves DefaultUsers unset.
    /// Each entry in Data gets this view model's navigate and clear commands, so actions on those
    /// entries are handled here. The whole summary becomes the single element of DefaultUsers.
    /// </summary>
    private async void LoadHealthUser()
    {
        var u = await _dashboardService.GetDefaultPassUser();
        if (u == null)
        {
            return;
        }

        u.Data.ForEach(v =>
        {
            v.NavigateToDeviceCommand = NavigateToDeviceCommand;
            v.ClearMessageCommand = ClearMessageCommand;
        });
        DefaultUsers = new ObservableCollection<DefaultUserPass>(new List<DefaultUserPass> { u });
    }

    #endregion DefaultUsers

    private void ProcessNotification(NotificationPayload p)
    {
        // Runs the payload's list factory and drops every notification whose WarningType is None.
        var notificationModelList = p.NotificationModelList.Invoke().Where(d => d.WarningType != WarningType.None).ToList();

        // Each default-password alert event carries a JSON DefaultPassDevice in its first
        // ExtraData value, and that object's Data entries are flattened into one sequence. An
        // entry is kept only if its Id is a key in DeviceInfo; when DeviceInfo is null, nothing is
        // kept. Each kept entry becomes a Warning row stamped with the current local time. The
        // query is lazy and runs at the ToList below.
        var deviceAlerts = notificationModelList
            .Where(v => v.SystemEvent.EventType == EventType.DefaultDevicePasswordAlert)
            .Select(v => Newtonsoft.Json.JsonConvert.DeserializeObject<DefaultPassDevice>(v.SystemEvent.ExtraData[0].Value))
            .Where(v => v.Data != null)
            .SelectMany(v => v.Data)
            .Where(v => (_resourceService.DeviceInfo?.ContainsKey(v.Id)) ?? false)
            .Select(v => new DeviceDefaultPaswordAlert
            {
                NavigateToDeviceCommand = NavigateToDeviceCommand,
                ClearMessageCommand = ClearMessageCommand,
                IPAddress = v.ClientIPAddress,
                Id = v.Id,
                Action = "",
                Type = "Warning",
                Event = "Default Password Alert",
                EventStartTime = DateTime.Now.ToString(),
                Remarks = _localeService.GetLocaleString("dashboardDefaultPasswordWarning"),
            });

        // Remove restored

        var defaultDevicePasswordRemoveList = notificationModelList
            .Where(v => v.SystemEvent.EventType == EventType.DefaultDevicePasswordRemove)
            .Select(v => v.Id).ToList();

        // Drops alerts whose Id matches the Id of any remove notification in the same payload. For
        // example, alerts for devices A and B plus a remove for B leave only A.
        var list = deviceAlerts.Where(v => !defaultDevicePasswordRemoveList.Contains(v.Id)).ToList();

        // When no application dispatcher exists, the update is skipped and the previous list stays
        // in place.
        if (Application.Current?.Dispatcher != null)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                // The list is replaced and rebound first, and paging is applied before Status is
                // computed, so the view and Status both reflect the new rows.
                _deviceDefaultPasswordAlertList = list;
                _pagedCollectionViewVisitor.UpdateCollection(_deviceDefaultPasswordAlertList);
                DeviceDefaultPasswordAlertCollectionView = _pagedCollectionViewVisitor.CollectionView;
                await _pagedCollectionViewVisitor.MarkAndApply();
                UpdateStatus();
            });
        }
    }

    /// <summary>
    /// Does nothing before the pager exists; otherwise it queues a re-filter and repage on the
    /// dispatcher.
    /// </summary>
    private void MarkAndApply()
    {
        if (_pagedCollectionViewVisitor != null)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await _pagedCollectionViewVisitor.MarkAndApply();
            });
        }
    }

    /// <summary>
    /// Error outranks Warning, and a list with neither gives an empty string. Rows built by
    /// ProcessNotification carry "Warning", so any of them present gives Warning.
    /// </summary>
    private void UpdateStatus() => Status = _deviceDefaultPasswordAlertList.Any(v => v.Type == WarningType.Error.ToString()) ? WarningType.Error.ToString() : _deviceDefaultPasswordAlertList.Any(v => v.Type == WarningType.Warning.ToString()) ? WarningType.Warning.ToString() : string.Empty;

    /// <summary>
    /// An empty filter accepts every row, null rows included. Otherwise a row matches on a
    /// case-insensitive substring of Event, IPAddress or Remarks; for example, "192.168" matches
    /// the IP 192.168.1.5.
    /// </summary>
    private bool IsValid(DeviceDefaultPaswordAlert alert)
    {
        if (string.IsNullOrEmpty(FilterText))
        {
            return true;
        }
        return alert != null && (alert.Event.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                                  || alert.IPAddress.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                                  || alert.Remarks.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                                          );
    }

    #region Status

    private string _status;
    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    #endregion Status

    #region NavigateToDevice

    private ICommand _navigateToDeviceCommand;

    public ICommand NavigateToDeviceCommand => _navigateToDeviceCommand ?? (_navigateToDeviceCommand = new DelegateCommand<DeviceDefaultPaswordAlert>(ExecuteNavigateToDeviceCommand));

    /// <summary>
    /// Navigates only while the authorization flag allows it. It opens the config module in the
    /// main region with the device id and the ResourceDetails config type.
    /// </summary>
    private void ExecuteNavigateToDeviceCommand(DeviceDefaultPaswordAlert vm)
    {
        if (_allowNavigateToDevices)
        {
            var navigationParameters = new NavigationParameters { { "id", vm.Id }, { "configType", ConfigTypeEnum.ResourceDetails } };
            _navigationService.Navigate(Modules.ConfigModule, navigationParameters, RegionNames.MainView);
        }
    }

    #endregion NavigateToDevice

    #region ClearMessage

    private ICommand _clearMessageCommand;

    public ICommand ClearMessageCommand => _clearMessageCommand ?? (_clearMessageCommand = new DelegateCommand<DeviceDefaultPaswordAlert>(ExecuteClearMessageCommand));

    /// <summary>
    /// Removes the first local row with the same Id and refreshes paging and Status. The service
    /// removal is requested even when no local row matched.
    /// </summary>
    private void ExecuteClearMessageCommand(DeviceDefaultPaswordAlert vm)
    {
        var item = _deviceDefaultPasswordAlertList.FirstOrDefault(v => v.Id == vm.Id);
        if (item != null)
        {
            _deviceDefaultPasswordAlertList.Remove(item);
            MarkAndApply();
            UpdateStatus();
        }
        _dashboardService.RemoveDevicePassword(vm.Id.ToString());
    }

    #endregion ClearMessage

    /// <summary>
    /// Ends the subscriptions before the base cleanup, so no notification reaches this instance
    /// afterwards.
    /// </summary>
    public override void Dispose()
    {
        _compositeDisposable?.Dispose();
        base.Dispose();
    }
}
