/*
 * Keeps the list of tab view models for one monitoring window, which is either the master window
 * or a detached one, and decides which actions that window allows. Logging in builds a collection
 * with one layout tab. Resource requests, PLC commands and VMDC messages go to the selected tab.
 * Alarm events pass through CanRenderAlarm, a back-pressure buffer and a 1500 ms throttle, and
 * then reach AddAlarmTab, which creates or activates the alarm tab. RegisterMonitorOnServer stores
 * the server's MonitorInfoResponse, and its setter passes that response on to every tab. OnLoad
 * must run before any alarms arrive, and DoLogout or Dispose tears the tabs down.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Constants;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Helpers;
using Dravavik.Monitoring.Module.Commands;
using Dravavik.Monitoring.Persistence;
using Dravavik.Monitoring.Views;

namespace Dravavik.Monitoring.ViewModels;

public class TabVm : ModuleVmBase, IPersistenceAware<TabState>, IPLCCommandHandler, IHandleVmdcUpdates
{
    /// <summary>
    /// Buffers alarm events between the notification subscription and the throttled AddAlarmTab;
    /// OnLoad starts it and Dispose releases it.
    /// </summary>
    private readonly RxBackPressureHandler<SystemEvent> _rxBackPressureHandler = new();
    private readonly IResourceService _resourceService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Holds the login-status subscription made in OnInit; Dispose releases it.
    /// </summary>
    private IDisposable _subscription;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Stays null until OnLoad runs; OnLoad checks it so the alarm pipeline is wired only once.
    /// </summary>
    private IDisposable _eventStream;
    /// <summary>
    /// True after the alarm tab is removed without being disposed, that is, detached;
    /// AlarmViewClosedEvent resets it. While true, the master stops taking untargeted alarms and
    /// ContentVm_Activate skips navigation.
    /// </summary>
    private bool _alarmVmDetached;
    private readonly IChimeService _chimeService;
    private ISystemLogger _logger;
    /// <summary>
    /// Copied from the authorization service on each authorization update; ExecuteDetachItem does
    /// nothing while it is false.
    /// </summary>
    private bool _canDetachView;

    [Dependency("MonitoringViewManager")]
    public IViewManager ViewManager { get; set; }

    /// <summary>
    /// Created in OnInit and handed to the alarm tab; it is dismissed when the alarm tab is removed
    /// and on logout.
    /// </summary>
    private AlarmNotification _alarmNotification;
    private readonly INavigationService _navigationService;
    private readonly IUserSettingsService _userSettingsService;
    private IVmdcMonitoringService _vmdcMonitoringService;
    private ServerFeatures _serverFeatures;
    /// <summary>
    /// Last window state received through ViewResizeCommand; Maximized blocks CanAdd.
    /// </summary>
    private WinState? _winState;
    /// <summary>
    /// Index of the last selected tab that was not the alarm tab, used to switch back after an
    /// alarm is dismissed automatically.
    /// </summary>
    private int _prevVisibleTabIndex;
    /// <summary>
    /// Set after RegisterMonitorOnServer gets the server response, and cleared by DoLogout.
    /// </summary>
    public bool IsRegisteredOnServer { get; set; } = false;
    /// <summary>
    /// Read by the delayed broadcast in RegisterMonitorOnServer, so a disposed instance sends
    /// nothing.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Subscription to the current run context's state requests; OnRunContextChanged replaces it.
    /// </summary>
    private IDisposable _contextObservable;
    public bool LoadItems { get; set; } = true;

    /// <summary>
    /// Exposed to support vmdc status detection.
    /// Not the right palce to determine the vmdc data tab
    /// </summary>
    public MonitorInfoResponse MonitorInfoResponse
    {
        get => _monitorInfoResponse;
        // A null response sets IsAlarmMonitor to false. ReValidateTabs then pushes the response to
        // every tab, so the tabs never keep an older response than this one.
        set
        {
            _monitorInfoResponse = value;
            IsAlarmMonitor = _monitorInfoResponse?.IsEnable ?? false;
            ReValidateTabs();
        }
    }

    private MonitorInfoResponse _monitorInfoResponse;

    private bool _isAlarmMonitor;

    public bool IsAlarmMonitor
    {
        get => _isAlarmMonitor;
        // Recomputes CanAdd, CanClose and CanDetach. For example, a detached window that becomes
        // an alarm monitor loses all three, while the master keeps CanDetach.
        set
        {
            SetProperty(ref _isAlarmMonitor, value);
            ValidateCanAdd();
            ValidateCanClose();
            CanDetach = IsMasterVm || !_isAlarmMonitor;
        }
    }

    /// <summary>
    /// Copies the window's tag onto every tab.
    /// </summary>
    protected override void OnTagChanged()
    {
        foreach (var tab in Items)
            tab.Tag = Tag;
    }

    /// <summary>
    /// The master updates BlockResourceMove only on its alarm tab, so its layout tabs keep their
    /// own value. A detached window blocks moves when view overwrite is not authorized, when it is
    /// an alarm monitor, or on the alarm tab. The master's alarm tab is always blocked. CanExecute
    /// is raised through the dispatcher because the response setter can run on a background task
    /// started by RegisterMonitorOnServer.
    /// </summary>
    private void ReValidateTabs()
    {
        Items?
            .ToList()
            .ForEach(v =>
            {
                v.MonitorInfoResponse = _monitorInfoResponse;
                if (!IsMasterVm || v is TabAlarmContentVm)
                    v.BlockResourceMove = !_authZService.AllowViewOverwrite || IsAlarmMonitor || v is TabAlarmContentVm;
            });


        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            ChangeLayoutCommand?.RaiseCanExecuteChanged();
            GroupActionCommand?.RaiseCanExecuteChanged();
        });
    }

    /// <summary>
    /// Example: a detached alarm monitor gets (false || false) &amp;&amp; …, which is false. A
    /// master window can close unless it is showing the VMDC view.
    /// </summary>
    private void ValidateCanClose()
    {
        CanClose = (IsMasterVm || !_isAlarmMonitor) && !IsVmdcView;
    }

    #region VMDC Controls

    private DelegateCommand _addVmdcLayout;

    private bool _showVmdcHeaderBtn;

    public bool ShowVmdcHeaderBtn
    {
        get => _showVmdcHeaderBtn;
        set => SetProperty(ref _showVmdcHeaderBtn, value);
    }

    /// <summary>
    /// The button shows only on the master window with the VMDC setting on. A WindowMaximized event
    /// hides it, and any other action recomputes it from the setting. AddVmdcLayout is re-queried
    /// on every pass.
    /// </summary>
    private void EvaluateVmdcHeaderButtonVisibility(VmdcViewActions vmdcViewActions = VmdcViewActions.InitState)
    {
        ShowVmdcHeaderBtn = IsVmdcSettingEnabled && IsMasterVm;
        if (vmdcViewActions == VmdcViewActions.WindowMaximized)
            ShowVmdcHeaderBtn = false;
        AddVmdcLayout.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Listens for VMDC view events from other windows and sets the initial visibility at once.
    /// </summary>
    public void SubscribeVmdcEvents()
    {
        _eventAggregator.GetEvent<VmdcViewEvent>().Subscribe(EvaluateVmdcHeaderButtonVisibility);
        EvaluateVmdcHeaderButtonVisibility(VmdcViewActions.InitState);
    }
    private bool _isVmdcView;

    public bool IsVmdcView
    {
        get => _isVmdcView;
        // A detached window entering the VMDC view publishes WindowMaximized, and the master hears
        // it through SubscribeVmdcEvents and hides its header button.
        set
        {
            SetProperty(ref _isVmdcView, value);
            ValidateCanAdd();
            CanDetach = !_isVmdcView;
            ValidateCanClose();
            if (!IsMasterVm && _isVmdcView)
                _eventAggregator.GetEvent<VmdcViewEvent>().Publish(VmdcViewActions.WindowMaximized);
        }
    }
    private bool _isVmdcSettingEnabled;

    public bool IsVmdcSettingEnabled
    {
        get => _isVmdcSettingEnabled;
        // When the setting changes, the header button visibility is evaluated again.
        set => SetProperty(ref _isVmdcSettingEnabled, value,
            () => EvaluateVmdcHeaderButtonVisibility(VmdcViewActions.InitState));
    }

    /// <summary>
    /// Tells if the monitor has any vmdc grid or not
    /// For non-vmdc grid, it is -1
    /// </summary>
    public bool IsVmdcParticipant => MonitorInfoResponse?.GridId > -1;
    /// <summary>
    /// Marks the main window, as opposed to a detached one; the add, close, detach, alarm and VMDC
    /// rules below all branch on it.
    /// </summary>
    public bool IsMasterVm { get; set; }

    /// <summary>
    /// Created lazily. It can run only while no admin tab is open.
    /// </summary>
    public DelegateCommand AddVmdcLayout => _addVmdcLayout ?? (_addVmdcLayout = new DelegateCommand(LoadVmdcTab,
                                                        CanExecuteAddVmdcLayout));

    #endregion
    /// <summary>
    /// Returns true when Items is null, because the ?? turns the missing result into false before
    /// it is negated.
    /// </summary>
    private bool CanExecuteAddVmdcLayout() => !(Items?.Any(tcvm => tcvm is TabContentAdminVm) ?? false);
    private ObservableCollection<TabContentVm> _items;

    /// <summary>
    /// Login and license restore replace the whole collection through the backing field, and logout
    /// sets it to null, so every reader checks for null.
    /// </summary>
    public ObservableCollection<TabContentVm> Items
    {
        get => _items;
        set => SetProperty(ref _items, value);
    }

    private int _selectedTabIndex;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        // GetCurrentTab already sees the new index here, so the remembered index skips the alarm
        // tab. The tour context and both commands then follow the new selection.
        set
        {
            SetProperty(ref _selectedTabIndex, value);
            if (GetCurrentTab() is not ViewModels.TabAlarmContentVm)
                _prevVisibleTabIndex = _selectedTabIndex;
            ValidateTourContext(value);
            ChangeLayoutCommand?.RaiseCanExecuteChanged();
            GroupActionCommand?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Returns true only for an index inside the list whose tab is not a TabAlarmContentVm; an
    /// index outside the list gives false.
    /// </summary>
    private bool IsIndexedTabAlarmContent(int index)
    {
        if (index <= -1 || index >= Items.Count) return false;
        return Items[index] is not ViewModels.TabAlarmContentVm;
    }

    private bool _canAdd = true;
    private bool _canClose = true;

    public bool CanAdd
    {
        get => _canAdd;
        set => SetProperty(ref _canAdd, value);
    }

    public bool CanClose
    {
        get => _canClose;
        set => SetProperty(ref _canClose, value);
    }

    /// <summary>
    /// Example: a master window that is maximized gets true &amp;&amp; false, so it cannot add tabs
    /// until ViewResizeCommand reports another state.
    /// </summary>
    private void ValidateCanAdd()
    {
        CanAdd = (IsMasterVm || !_isAlarmMonitor) && _winState != WinState.Maximized && !IsVmdcView;
    }

    private bool _canDetach = true;

    public bool CanDetach
    {
        get => _canDetach;
        set => SetProperty(ref _canDetach, value);
    }

    /// <summary>
    /// Any index outside the list, or an empty or null list, clears the tour context.
    /// </summary>
    private void ValidateTourContext(int tabIndex)
    {
        if (Items == null || !Items.Any() || tabIndex < 0 || tabIndex >= Items.Count)
        {
            TourBtnContext = null;
            return;
        }

        TourBtnContext = Items[tabIndex];
    }

    /// <summary>
    /// The logger is created before the other setup. OnInit wires the login, alarm, resource and
    /// authorization streams before the feature and settings streams start feeding
    /// ValidateVmdcModeSetting.
    /// </summary>
    public TabVm(IDialogService dialogService, IResourceService resourceService, INotificationService notificationService,
        IEventAggregator eventAggregator, IChimeService chimeService, IUserSettingsService userSettingsService,
        INavigationService navigationService, IVmdcMonitoringService vmdcMonitoringService, IAppVersionHandler appVersionHandler)
    {
        _logger = _loggerFactory.GetSystemLogger(ModuleName);
        _chimeService = chimeService;
        _eventAggregator = eventAggregator;
        _notificationService = notificationService;
        _resourceService = resourceService;
        _dialogService = dialogService;
        _navigationService = navigationService;
        _userSettingsService = userSettingsService;
        _vmdcMonitoringService = vmdcMonitoringService;
        OnInit();
        //collab with Vmdc
        appVersionHandler.SupportedFeaturesStream.Subscribe(v =>
        {
            _serverFeatures = v;
            ValidateVmdcModeSetting();
        });
        //react on vmdc mode setting changes
        _userSettingsService.UserSettingsStream.Subscribe(m =>
        {
            if (m?.RemoteSettings?.Bag != null)
            {
                ValidateVmdcModeSetting();
                if (!IsVmdcSettingEnabled)
                {
                    var tcVmdc = Items?.FirstOrDefault(item => item is TabContentAdminVm);
                    if (tcVmdc != null)
                        RemoveTabViewCommand.Execute(tcVmdc);
                }
            }
        });
    }

    /// <summary>
    /// On login the backing field gets a new collection holding one layout tab, and a change
    /// notification points the bindings at it.
    /// </summary>
    private void OnInit()
    {
        _alarmNotification = new AlarmNotification(_userSettingsService, _chimeService, _eventAggregator);
        _alarmNotification.OnAutoDismiss += _alarmNotification_OnAutoDismiss;
        _subscription = _authService.LoginStatusStream.Subscribe(v =>
        {
            if (v)
            {
                _items = new ObservableCollection<TabContentVm>();
                ExecuteAddItem(GetLayoutVm());
                RaisePropertyChanged(nameof(Items));
            }
        });
        // Closing the separate alarm view lets the master take untargeted alarms again.
        _eventAggregator.GetEvent<AlarmViewClosedEvent>().Subscribe(() => _alarmVmDetached = false);
        _eventAggregator.GetEvent<ResourceActionRequestEvent>().Subscribe(v =>
        {
            // Only the master handles resource requests. If the selected tab refuses the resource,
            // a new layout tab with the basic one-grid layout is added and the resource goes
            // there.
            if (IsMasterVm && SelectedTabIndex != -1 && Items.Any())
                if (!Items[SelectedTabIndex].AccomodateResource(v))
                {
                    var tcLayoutVm = GetLayoutVm();
                    tcLayoutVm.GridVm = new GridVm(_resourceService) { TemplateKey = LayoutTemplateKeys.Basic_Layout_1, RunContext = RunContext, Tag = Tag };
                    ExecuteAddItem(tcLayoutVm);
                    tcLayoutVm.AccomodateResource(v);
                }
        });

        // Each authorization update refreshes the detach permission and the VMDC setting.
        GetAuthZStream().Subscribe(v =>
        {
            _canDetachView = _authZService.AllowDetachWindow;
            ValidateVmdcModeSetting();
        }
        );
    }

    private TabContentVm _tourBtnContext;
    private TabAlarmContentVm _tabAlarmContentVm;
    private TabContentAdminVm _tabContentAdminVm;
    /// <summary>
    /// ExecuteDetachItem sets this to InTransition while a view detaches and then back to Min.
    /// </summary>
    private WinState _winStateReq = WinState.Min;
    /// <summary>
    /// A new object is assigned each time to signal the view to restore its window; the value
    /// itself carries nothing.
    /// </summary>
    private object _requestWindowRestore;

    public WinState WinStateReq
    {
        get => _winStateReq;
        set => SetProperty(ref _winStateReq, value);
    }

    public object RequestWindowRestore
    {
        get => _requestWindowRestore;
        set => SetProperty(ref _requestWindowRestore, value);
    }

    public TabContentVm TourBtnContext
    {
        get => _tourBtnContext;
        set => SetProperty(ref _tourBtnContext, value);
    }

    public TabAlarmContentVm TabAlarmContentVm
    {
        get => _tabAlarmContentVm;
        set => SetProperty(ref _tabAlarmContentVm, value);
    }

    public TabContentAdminVm TabContentAdminVm
    {
        get => _tabContentAdminVm;
        set => SetProperty(ref _tabContentAdminVm, value);
    }

    private DelegateCommand _changeLayoutCommand;

    public DelegateCommand ChangeLayoutCommand => _changeLayoutCommand ?? (_changeLayoutCommand =
                                                      new DelegateCommand(ExecuteChangeLayoutCommand,
                                                          CanExecuteChangeLayoutCommand));

    /// <summary>
    /// Needs no current tab, an unblocked tab, or an alarm-monitor tab, and then also needs the
    /// group-action check with a null action. That check fails without a current tab, so the result
    /// is false when no tab is selected.
    /// </summary>
    private bool CanExecuteChangeLayoutCommand()
    {
        var currentTab = GetCurrentTab();
        return (currentTab == null || !currentTab.BlockResourceMove || currentTab.IsAlarmMonitor) &&
               ValidateCurrentTabGroupActionCommand(null);
    }

    /// <summary>
    /// False when no tab is selected or the selected tab is an active admin tab; otherwise the tab
    /// decides.
    /// </summary>
    private bool ValidateCurrentTabGroupActionCommand(string action)
    {
        var currentTab = GetCurrentTab();
        return currentTab != null && !(currentTab is TabContentAdminVm && currentTab.IsActive) &&
               currentTab.CanExecuteGroupActionCommand(action);
    }

    /// <summary>
    /// Acts only on layout tabs whose own ChangeLayout command can run.
    /// </summary>
    private void ExecuteChangeLayoutCommand()
    {
        if (GetCurrentTab() is TabContentLayoutVm tabContentLayoutVm &&
            tabContentLayoutVm.ChangeLayout.CanExecute())
            tabContentLayoutVm.ChangeLayout.Execute();
    }

    /// <summary>
    /// A GridId of -1 means not registered. Only the change from unregistered to registered calls
    /// NotifyLayoutState. For example, old null and new GridId 3 calls it, but old 2 and new 5 does
    /// not.
    /// </summary>
    public void UpdateMonitoringInfoResponse(MonitorInfoResponse monitorInfoResponse)
    {
        var wasMonitorRegistered = MonitorInfoResponse != null && MonitorInfoResponse.GridId != -1;
        var isMonitorRegistered = monitorInfoResponse != null && monitorInfoResponse.GridId != -1;
        var monitorRegistered = !wasMonitorRegistered && isMonitorRegistered;
        MonitorInfoResponse = monitorInfoResponse;
        if (monitorRegistered)
            NotifyLayoutState();
    }

    /// <summary>
    /// The new layout is applied only when the incoming response is enabled, not auto-layout, and
    /// differs from a non-null stored layout. A null incoming response counts as auto-layout and is
    /// skipped.
    /// </summary>
    public void UpdateLayoutFromAlarmMonitor(MonitorInfoResponse monitorInfoResponse)
    {
        if (!(monitorInfoResponse?.IsAutoLayout ?? true) && monitorInfoResponse?.IsEnable == true &&
            MonitorInfoResponse.LayoutSetting != null &&
            MonitorInfoResponse.LayoutSetting != monitorInfoResponse?.LayoutSetting)
            (GetCurrentTab() as TabContentLayoutVm)?.ChangeLayoutForAlarmMonitor(monitorInfoResponse
                ?.LayoutSetting);
    }
    /// <summary>
    /// Reloads the selected layout tab once the monitor is registered.
    /// </summary>
    private void NotifyLayoutState()
    {
        (GetCurrentTab() as TabContentLayoutVm)?.OnLoad();
    }

    private ICommand _addTabViewCommand;

    /// <summary>
    /// Content that is not a layout tab is replaced by a new layout tab in ExecuteAddItem.
    /// </summary>
    public ICommand AddTabViewCommand => _addTabViewCommand ?? (_addTabViewCommand =
                                             new DelegateCommand<TabContentVm>(ExecuteAddItem));

    private ICommand _reArrangeTabViewCommand;

    public ICommand ReArrangeTabViewCommand => _reArrangeTabViewCommand ??
                                               (_reArrangeTabViewCommand =
                                                   new DelegateCommand<Tuple<int, int>>(ExecuteReArrangeTabView));

    /// <summary>
    /// Moves the tab from Item1 to Item2 without changing SelectedTabIndex, so the tour context is
    /// recomputed for whichever tab now sits at that index.
    /// </summary>
    private void ExecuteReArrangeTabView(Tuple<int, int> indices)
    {
        Items.Move(indices.Item1, indices.Item2);
        ValidateTourContext(SelectedTabIndex);
    }

    private DelegateCommand<WinState?> _viewResizeCommand;

    /// <summary>
    /// Any content that is not a layout tab is replaced by a new one. Command re-evaluation is
    /// queued on the dispatcher so it runs after the UI has taken the new item.
    /// </summary>
    private void ExecuteAddItem(TabContentVm tabContentVm)
    {
        var tabContentLayoutVm = tabContentVm as TabContentLayoutVm ?? GetLayoutVm();
        Items.Add(tabContentLayoutVm);
        Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            ChangeLayoutCommand?.RaiseCanExecuteChanged();
            GroupActionCommand?.RaiseCanExecuteChanged();
        });
    }

    public DelegateCommand<WinState?> ViewResizeCommand => _viewResizeCommand ??
                                                           (_viewResizeCommand =
                                                               new DelegateCommand<WinState?>(
                                                                   ExecuteViewResizeCommand));

    /// <summary>
    /// Stores the window state so CanAdd can block adding while maximized.
    /// </summary>
    public void ExecuteViewResizeCommand(WinState? winState)
    {
        _winState = winState;
        ValidateCanAdd();
    }

    /// <summary>
    /// True points the tour context at the selected tab; false passes -1, which clears it.
    /// </summary>
    private void TabContentVm_NotifyTourLayout(bool e)
    {
        ValidateTourContext(e ? SelectedTabIndex : -1);
        ChangeLayoutCommand?.RaiseCanExecuteChanged();
        GroupActionCommand?.RaiseCanExecuteChanged();
    }

    private ICommand _removeTabViewCommand;

    /// <summary>
    /// CanExecuteRemove keeps the last empty layout tab from being removed.
    /// </summary>
    public ICommand RemoveTabViewCommand => _removeTabViewCommand ?? (_removeTabViewCommand =
                                                new RemoveTabViewCommand<TabContentVm>(ExecuteRemoveItem,
                                                    CanExecuteRemove));

    /// <summary>
    /// PreDispose is set before removal, and removal disposes the tab. Removing the alarm tab also
    /// dismisses its notification, and removing the admin tab clears its reference.
    /// </summary>
    private void ExecuteRemoveItem(TabContentVm tabContentVm)
    {
        tabContentVm.PreDispose = true;
        RemoveItem(tabContentVm, true);
        ChangeLayoutCommand?.RaiseCanExecuteChanged();
        GroupActionCommand?.RaiseCanExecuteChanged();
        if (tabContentVm is TabAlarmContentVm) _alarmNotification?.DismissNotificationCommand.Execute(null);
        if (tabContentVm is TabContentAdminVm) TabContentAdminVm = null;
    }

    private DelegateCommand<string> _groupActionCommand;

    public DelegateCommand<string> GroupActionCommand => _groupActionCommand ??
                                                         (_groupActionCommand = new DelegateCommand<string>(
                                                             ExecuteGroupActionCommand,
                                                             CanExecuteGroupActionCommand));

    /// <summary>
    /// Stop runs on every active tab, removes the tabs that then report CanBeDisposed, and resets
    /// the layout of the selected tab. Export and Sync are awaited on the first active tab only.
    /// Any exception ends the action without further handling.
    /// </summary>
    private async void ExecuteGroupActionCommand(string action)
    {
        try
        {
            if (Items != null)
                if (action == GroupActions.Stop)
                {
                    var activeTabs = Items.Where(x => x.IsActive).ToList();
                    activeTabs.ForEach(i => i.InvokeGroupAction(action));
                    activeTabs.Where(v => v.CanBeDisposed).ToList().ForEach(v => RemoveTabViewCommand.Execute(v));

                    var currentTab = GetCurrentTab();
                    if (currentTab == null)
                        return;
                    currentTab.ResetLayout();
                }
                else if (action.Equals(GroupActions.Export))
                {
                    await Items.ToList().Find(x => x.IsActive).InvokeGroupAction(action);
                }
                else if (action == GroupActions.Sync)
                {
                    await Items.ToList().Find(x => x.IsActive).InvokeGroupAction(action);
                }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Both Stop conditions come down to: this window is not an alarm monitor and the selected tab
    /// blocks resource moves. Every other action goes straight to the selected-tab check.
    /// </summary>
    private bool CanExecuteGroupActionCommand(string action)
    {
        if (action == GroupActions.Stop)
        {
            var currentTab = GetCurrentTab();
            if ((!IsAlarmMonitor && currentTab != null && currentTab.ContainerLayoutAdded &&
                 currentTab.BlockResourceMove) ||
                (!IsAlarmMonitor && currentTab != null && currentTab.BlockResourceMove))
                return false;
        }

        return ValidateCurrentTabGroupActionCommand(action);
    }

    /// <summary>
    /// Copies the hidden flag onto every tab.
    /// </summary>
    protected override void OnIsHiddenChange()
    {
        if (Items == null)
            return;
        foreach (var tab in Items)
            tab.IsHidden = IsHidden;
    }

    /// <summary>
    /// The tab is cast to TabContentLayoutVm, so every item is expected to be one. Disposing also
    /// unhooks Activate. The removal hooks, the response and the active flag are cleared in every
    /// case. Keeping the alarm tab undisposed, as when it is detached, marks it detached. With
    /// addNew, an emptied list gets a new layout tab.
    /// </summary>
    private void RemoveItem(TabContentVm tabContentVm, bool dispose = false, bool addNew = true)
    {
        var tab = tabContentVm as TabContentLayoutVm;
        if (dispose)
        {
            tab.Activate -= ContentVm_Activate;
            tab.Dispose();
            AddVmdcLayout.RaiseCanExecuteChanged();
        }
        tab.RequestDisposal -= Item_RequestDisposal;
        tab.NotifyTourLayout -= TabContentVm_NotifyTourLayout;
        tab.MonitorInfoResponse = null;
        tabContentVm.IsActive = false;
        // Runs synchronously on the UI thread, so the count check below already sees the removal.
        Application.Current.Dispatcher.Invoke(() => Items?.Remove(tabContentVm));
        if (tab == TabAlarmContentVm)
        {
            if(!dispose)
                _alarmVmDetached = true;
            TabAlarmContentVm.Activate -= ContentVm_Activate;
            TabAlarmContentVm = null;
        }

        if (tab is TabContentAdminVm)
        {
            TabContentAdminVm = null;
        }

        if (addNew)
            if (Items?.Count == 0)
                ExecuteAddItem(GetLayoutVm());
    }

    /// <summary>
    /// Refuses only when the single tab is a layout tab with no grid, because removing it would
    /// make RemoveItem add another empty layout tab.
    /// </summary>
    private bool CanExecuteRemove(TabContentVm tabContentVm)
    {
        if (Items is { Count: 1 } && Items[0] is TabContentLayoutVm { GridVm: null })
            return false;
        return true;
    }

#region Detaches

    DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> _detachVmCommand;

    public DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>> DetachViewCommand =>
        _detachVmCommand ?? (_detachVmCommand =
            new DelegateCommand<ViewCommandParameter<IDetachableView, IViewContainer>>(
                ExecuteDetachItem));

    /// <summary>
    /// Alarm tabs never detach here, and nothing detaches without permission. The tab leaves this
    /// list undisposed, and an emptied list gets a new layout tab. The window state request is
    /// InTransition only while the view manager moves the view. The run context state is saved
    /// last.
    /// </summary>
    private void ExecuteDetachItem(ViewCommandParameter<IDetachableView, IViewContainer> commandParameter)
    {
        if (commandParameter.Item1.DataContext is TabAlarmContentVm || !_canDetachView) return;
        var tabVm = Items.FirstOrDefault(v => v == commandParameter.Item1.DataContext);
        if (tabVm != null)
        {
            tabVm.OnBeforeDetaching();
            RemoveItem(tabVm, false, true);
        }

        WinStateReq = WinState.InTransition;
        ViewManager.Detach(commandParameter.Item1, commandParameter.Item2);
        WinStateReq = WinState.Min;
        var currentTab = GetCurrentTab();
        if (currentTab?.IsVmdcParticipant == true)
            currentTab?.NotifyVmdcState();
        RunContext.SaveState();
    }

#endregion

    /// <summary>
    /// Every item must be a TabContentLayoutVm, and items are added on the UI thread. Alarm tabs
    /// get the Activate hook. Other tabs get the run context, and their handlers are removed before
    /// being added, so tabs that GetLayoutVm already wired are not hooked twice.
    /// </summary>
    public void AddItems(params TabContentVm[] items)
    {
        if (items != null)
        {
            items.ToList().ForEach(v =>
            {
                var tabTabContentLayoutVm = v as TabContentLayoutVm;
                tabTabContentLayoutVm.MonitorInfoResponse = MonitorInfoResponse;
                tabTabContentLayoutVm.DialogService = _dialogService;
                Application.Current.Dispatcher.Invoke(() => Items.Add(v));
                if (v is TabAlarmContentVm tabAlarmContentVm)
                {
                    TabAlarmContentVm = tabAlarmContentVm;
                    tabAlarmContentVm.Activate += ContentVm_Activate;
                }
                else
                {
                    tabTabContentLayoutVm.RunContext = RunContext;
                    tabTabContentLayoutVm.RequestDisposal -= Item_RequestDisposal;
                    tabTabContentLayoutVm.RequestDisposal += Item_RequestDisposal;
                    tabTabContentLayoutVm.NotifyTourLayout -= TabContentVm_NotifyTourLayout;
                    tabTabContentLayoutVm.NotifyTourLayout += TabContentVm_NotifyTourLayout;
                }
            });
            ValidateTourContext(SelectedTabIndex);
        }
    }

    /// <summary>
    /// Switches back only while the previous index is still in the list. For example, a previous
    /// index of 2 with a count of 2 gives -1, so the selection stays.
    /// </summary>
    private void _alarmNotification_OnAutoDismiss()
    {
        if (_userSettingsService.UserSettings?.LocalSettings?.EnableSwitchToPreviousView == true)
        {
            var actualPrevIndex = Items.Count > _prevVisibleTabIndex ? _prevVisibleTabIndex : -1;
            if (actualPrevIndex >= 0)
                SelectedTabIndex = actualPrevIndex;
        }
    }

    /// <summary>
    /// Deferred on the dispatcher at Render priority, so the tab finishes raising its event before
    /// it is removed.
    /// </summary>
    private void Item_RequestDisposal(object sender, EventArgs e)
    {
        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            ExecuteRemoveItem(sender as TabContentLayoutVm);
        }, DispatcherPriority.Render);
    }

    /// <summary>
    /// The master navigates to the monitoring main view only when asked to force it and the alarm
    /// tab is not detached. The index is captured first, the restore signal is raised, and the
    /// alarm tab is selected after 500 ms on a pool thread.
    /// </summary>
    private void ContentVm_Activate(bool forceNavigation = false)
    {
        if (TabAlarmContentVm != null)
        {
            if (!_alarmVmDetached && IsMasterVm && forceNavigation)
                _navigationService.Navigate(Modules.MonitoringModule, null, RegionNames.MainView);
            int index = Items.IndexOf(TabAlarmContentVm);
            if (index != -1)
            {
                RequestWindowRestore = new object();
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    SelectedTabIndex = index;
                });
            }
        }
    }

    /// <summary>
    /// Every tab is disposed with no replacement, and Items becomes null. Clearing the response
    /// also turns IsAlarmMonitor off through its setter.
    /// </summary>
    public void DoLogout()
    {
        if (Items != null)
        {
            Items.ToList().ForEach(v => RemoveItem(v, true, false));
            Items.Clear();
            Items = null;
        }

        _alarmNotification.DismissNotificationCommand.Execute(null);
        MonitorInfoResponse = null;
        IsRegisteredOnServer = false;
    }
    /// <summary>
    /// Used by vmdc to reset Monitoring layout
    /// </summary>
    public void OnLicenseExpired()
    {
        DoLogout();
    }
    /// <summary>
    /// Used by vmdc to resume Monitoring layout
    /// </summary>
    public void OnLicenseRestored()
    {
        // Rebuilds the collection the same way the login handler does, with one new layout tab.
        _items = new ObservableCollection<TabContentVm>();
        ExecuteAddItem(GetLayoutVm());
        RaisePropertyChanged(nameof(Items));
    }

    /// <summary>
    /// _isDisposed is set first so a pending delayed broadcast from RegisterMonitorOnServer is
    /// skipped.
    /// </summary>
    public override void Dispose()
    {
        _isDisposed = true;
        DoLogout();
        base.Dispose();
        _contextObservable?.Dispose();
        _subscription?.Dispose();
        _subscription = null;
        _eventStream?.Dispose();
        _eventStream = null;
        _rxBackPressureHandler.Dispose();
    }

    /// <summary>
    /// Tabs that return null state are skipped. The result is null when there are no items or when
    /// no tab gave a state.
    /// </summary>
    public TabState GetState()
    {
        if (Items == null)
            return null;

        List<TabContentVmState> items = new();
        foreach (var item in Items)
        {
            var state = item.GetState();
            if (state != null)
                items.Add(state);
        }

        if (!items.Any())
            return null;

        return new TabState() { TabContentStates = items };
    }

    /// <summary>
    /// Alarm events that pass CanRenderAlarm go into the back-pressure handler. The throttle passes
    /// on only the latest event after 1500 ms of quiet. For example, events at 0, 500 and 1000 ms
    /// produce one AddAlarmTab call near 2500 ms with the third event.
    /// </summary>
    public void OnLoad()
    {
        if (_eventStream == null)
        {
            _eventStream = _notificationService.Subscribe(EventType.AlarmIsTriggered).Where(CanRenderAlarm)
                .Subscribe(v => _rxBackPressureHandler.Add(v));
            _rxBackPressureHandler.Stream.Throttle(TimeSpan.FromMilliseconds(1500)).Subscribe(AddAlarmTab);
            _rxBackPressureHandler.Start();
        }
    }

    /// <summary>
    /// Works only when the server supports bulk alarms. When the Object value is JSON named
    /// ResourceIDs, its first entry becomes the SourceId, and an empty list keeps the old one. A
    /// parse failure returns the event unchanged.
    /// </summary>
    private SystemEvent TransformData(SystemEvent eventData)
    {
        if (!_serverFeatures.BulkAlarmSupported)
            return eventData;

        string jsonString = eventData?.GetKeyValue("Object")?.Value;

        if (!string.IsNullOrWhiteSpace(jsonString))
        {
            try
            {
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<BUlkAlarmData>(jsonString);
                if(data.Name == "ResourceIDs")
                    eventData.SourceId = data?.Data?.FirstOrDefault() ?? eventData.SourceId;

            }
            catch (Exception e)
            {
            }
        }
                   
        return eventData;
        
    }

    /// <summary>
    /// The master accepts alarms for offline VMDC monitors. A target of alarm_monitor, matched
    /// without regard to case, is accepted only by an alarm-monitor window with items. Otherwise
    /// the window must not be an alarm monitor, and the target must equal MonitorId, or be blank on
    /// a master whose alarm tab is not detached. Example: target "4" with MonitorId 4 and items
    /// present gives true.
    /// </summary>
    private bool CanRenderAlarm(SystemEvent v)
    {
        var alarmPostInScreen = (IsAlarmMonitor && Items != null);
        var targetMonitorId = v.GetKeyValue("MonitorId")?.Value;
        bool isAlarmMonitorRq = string.Equals(targetMonitorId, "alarm_monitor", StringComparison.OrdinalIgnoreCase);

        // Master VM handles VMDC alarms for offline monitors
        if (IsMasterVm && _vmdcMonitoringService.IsOfflineTargetMonitor(targetMonitorId))
        {
            return true;
        }

        if (isAlarmMonitorRq && alarmPostInScreen)
        {
            return true;
        }

        return !isAlarmMonitorRq && !alarmPostInScreen &&
               ((!string.IsNullOrWhiteSpace(targetMonitorId) &&
                    int.TryParse(targetMonitorId, out var targetId) &&
                    targetId == MonitorId) || (!_alarmVmDetached && string.IsNullOrWhiteSpace(targetMonitorId) && IsMasterVm)) &&
               Items != null;
    }

    /// <summary>
    /// VMDC mode needs authorization, server support and the user's remote VmdcMode flag; a missing
    /// bag counts as off.
    /// </summary>
    private void ValidateVmdcModeSetting()
        => IsVmdcSettingEnabled = _authZService.AllowVmdcControl && _serverFeatures.VMDCSupported &&
                                     (_userSettingsService.UserSettings.RemoteSettings?.Bag?.VmdcMode ?? false);

    /// <summary>
    /// Does nothing before login or without state. Otherwise it disposes and clears every tab and
    /// drops the alarm and admin references before rebuilding.
    /// </summary>
    public void LoadState(TabState state)
    {
        if (Items == null || state == null)
            return;

        foreach (var v in Items)
            v.Dispose();
        Items.Clear();
        TabAlarmContentVm = null;
        TabContentAdminVm = null;

        LoadTabFromState(state);
    }

    /// <summary>
    /// VMDC tab states are restored only while the setting is on and are dropped otherwise; if
    /// nothing remains, one new layout tab is used. For example, [vmdc, layout] with the setting
    /// off gives one layout tab. This path appends to Items and does not clear them.
    /// </summary>
    private void LoadTabFromState(TabState state)
    {
        var tab = state.TabContentStates.Select(v =>
                                                    {
                                                        TabContentLayoutVm val = null;
                                                        if (v.IsVmdcTab)
                                                        {
                                                            if (IsVmdcSettingEnabled)
                                                                val = GetTabContentAdminVm();
                                                        }
                                                        else
                                                            val = GetLayoutVm();
                                                        val?.LoadState(v);
                                                        return val;
                                                    }).Where(v => v != null)
                                                .ToArray();
        if (tab?.Count() == 0)
            tab = new[] { GetLayoutVm() };
        AddItems(tab);
    }

    /// <summary>
    /// Hooks disposal requests and loads the VMDC layout at once. A detached window also announces
    /// WindowMaximized.
    /// </summary>
    private TabContentAdminVm GetTabContentAdminVm()
    {
        var tabContentAdminVm = new TabContentAdminVm(_eventAggregator, _dialogService, _resourceService, _authZService,
                                                      _userSettingsService, _vmdcMonitoringService)
        {
            MonitorInfoResponse = MonitorInfoResponse
        };
        tabContentAdminVm.RequestDisposal += Item_RequestDisposal;
        tabContentAdminVm.LoadVmdcLayout();
        if (!IsMasterVm)
            _eventAggregator.GetEvent<VmdcViewEvent>().Publish(VmdcViewActions.WindowMaximized);
        return tabContentAdminVm;
    }

    /// <summary>
    /// Tour and disposal handlers are attached here, before AddItems, which re-hooks them without
    /// duplicates.
    /// </summary>
    private TabContentLayoutVm GetLayoutVm()
    {
        var layoutVm = new TabContentLayoutVm(_dialogService, _resourceService, _authZService, _vmdcMonitoringService);
        layoutVm.NotifyTourLayout += TabContentVm_NotifyTourLayout;
        layoutVm.RequestDisposal += Item_RequestDisposal;
        layoutVm.MonitorInfoResponse = MonitorInfoResponse;
        layoutVm.RunContext = RunContext;
        return layoutVm;
    }

    /// <summary>
    /// The old state subscription is released before the base runs. A new one is made only when the
    /// context is a MonitoringRunContext, and every existing tab gets the new context.
    /// </summary>
    protected override void OnRunContextChanged()
    {
        _contextObservable?.Dispose();
        base.OnRunContextChanged();
        _contextObservable = (RunContext as MonitoringRunContext)?.StateRequestStream.Subscribe(LoadTabFromState);
        if (Items == null)
            return;
        foreach (TabContentVm tcvm in Items)
            tcvm.RunContext = RunContext;
    }

    /// <summary>
    /// Adds the admin tab once and otherwise selects the existing one, then re-queries
    /// AddVmdcLayout, which is disabled while the tab exists.
    /// </summary>
    private void LoadVmdcTab()
    {
        if (TabContentAdminVm == null)
        {
            TabContentAdminVm = GetTabContentAdminVm();
            AddItems(TabContentAdminVm);
        }
        else
        {
            SelectedTabIndex = Items.IndexOf(TabContentAdminVm);
        }
        AddVmdcLayout.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// For offline VMDC targets the master only plays the notification. Otherwise the alarm tab is
    /// created on first use. An alarm-monitor window then removes every other tab, and the
    /// remaining alarm tab keeps the list from emptying. The event is processed after activation,
    /// and errors are logged.
    /// </summary>
    private async void AddAlarmTab(SystemEvent eventData)
    {
        try
        {
            var targetMonitorId = eventData.GetKeyValue("MonitorId")?.Value;
            
            // Master VM handles VMDC alarms locally
            if (IsMasterVm && _vmdcMonitoringService.IsOfflineTargetMonitor(targetMonitorId))
            {
                _alarmNotification.Notify();
                return;
            }
            
            if (TabAlarmContentVm == null)
            {
                TabAlarmContentVm = new TabAlarmContentVm(_userSettingsService, 
                                                          _dialogService,
                                                          _resourceService,
                                                            _eventAggregator,
                                                            _authZService, 
                                                            _chimeService,
                                                            _alarmNotification, 
                                                            _vmdcMonitoringService)
                {
                    MonitorInfoResponse = MonitorInfoResponse
                };
                AddItems(TabAlarmContentVm);
            }

            if (IsAlarmMonitor)
            {
                Items.Where(v => v is not ViewModels.TabAlarmContentVm)
                    .ToList()
                    .ForEach(v =>
                    {
                        RemoveItem(v, true);
                    });
            }

            ContentVm_Activate();
            var data = TransformData(eventData);
            await TabAlarmContentVm.ProcessEvent(data);
        }
        catch (Exception ex)
        {
            _logger.Error("Error in AddAlarmTab", ex);
        }
    }

    /// <summary>
    /// Admin tabs do not get VMDC messages. A tab that becomes disposable is removed later on the
    /// dispatcher.
    /// </summary>
    public void HandleVmdcCommands(VmdcMessage vmdcMessage)
    {
        var tabVm = GetCurrentTab();
        if (tabVm != null && tabVm is not ViewModels.TabContentAdminVm)
        {
            tabVm.HandleVmdcMessages(vmdcMessage);
            if (tabVm.CanBeDisposed)
            {
                Application.Current?.Dispatcher?.BeginInvoke(() => RemoveItem(tabVm, true));
            }
        }
    }

    /// <summary>
    /// Same routing as VMDC messages, but removal follows the tab's IsDisposed flag.
    /// </summary>
    public void HandlePlcCommand(BaseCommand command)
    {
        var tabVm = GetCurrentTab();
        if (tabVm != null && tabVm is not ViewModels.TabContentAdminVm)
        {
            tabVm.HandlePlcCommand(command);
            if (tabVm.IsDisposed)
            {
                Application.Current?.Dispatcher?.BeginInvoke(() => RemoveItem(tabVm, true));
            }
        }
    }
    
    /// <summary>
    /// GetCurrentTab guards the index before the selected tab is used directly.
    /// </summary>
    public void ChangePlayerState(bool isActivated)
    {
        if (GetCurrentTab() != null)
        {
            Items[SelectedTabIndex].ChangePlayerState(isActivated);
        }
    }
    
    /// <summary>
    /// Null when Items is null or empty, or when SelectedTabIndex falls outside the list.
    /// </summary>
    public TabContentVm GetCurrentTab() => Items != null && Items.Any() && Items.Count > SelectedTabIndex &&
                                           SelectedTabIndex > -1
        ? Items[SelectedTabIndex]
        : null;

    /// <summary>
    /// Nothing happens without a selected tab, and an admin tab suppresses the broadcast. The
    /// background task registers the monitor, applies the response and marks the registration. It
    /// also notifies when the response lacks a subscriber id but this client has one, and loads the
    /// admin tab's monitor. A requested broadcast waits 2 s and is skipped if this instance was
    /// disposed.
    /// </summary>
    public void RegisterMonitorOnServer(string viewId, bool vmdcBroadcastRequested = false)
    {
        var currentTab = GetCurrentTab();
        if (currentTab != null)
        {
            if (currentTab is TabContentAdminVm)
                vmdcBroadcastRequested = false;

            Task.Run(async () =>
            {
                var monitorInfoRq = GetMonitorInfo(viewId, isMainMonitor: IsMasterVm);
                var mi = await _vmdcMonitoringService.UpdateMonitoringState(monitorInfoRq);
                AddVmdcLayout.RaiseCanExecuteChanged();
                UpdateMonitoringInfoResponse(mi);
                IsRegisteredOnServer = true;

                if (string.IsNullOrWhiteSpace(mi?.VmdcExtraData?.SubscriberId) &&
                    !string.IsNullOrWhiteSpace(_notificationService.SubscriberId)) //handle window close operation
                    NotifyVmdcState();

                var tcavm = currentTab as TabContentAdminVm;
                if (tcavm != null)
                    await tcavm.LoadVmdcMonitor();

                if (vmdcBroadcastRequested)
                {// handle detach since the window state is inbetween thr state change event
                    await Task.Delay(2000);
                    // Check if this VM has been disposed before sending broadcast
                    // This prevents old VMs from interfering when a new TabVm is created (e.g., after vmdc disable/enable)
                    if (!_isDisposed)
                        NotifyVmdcState(true);
                }
            });
        }
    }

    /// <summary>
    /// Without a stored response the request uses defaults. For example, MonitorId 3 gives the
    /// names "Monitor_3", GridId -1, the basic one-grid layout name, and false flags. CreatedOn
    /// keeps the previous window state's time, or else the current time.
    /// </summary>
    public MonitorInfoRequest GetMonitorInfo(string viewId, bool isMainMonitor)
    {
        return new MonitorInfoRequest
        {
            MonitorId = MonitorId,
            MonitorName = MonitorInfoResponse?.MonitorName ?? $"Monitor_{MonitorId}",
            Name = MonitorInfoResponse?.Name ?? $"Monitor_{MonitorId}",
            UserName = _authService.Username,
            TileNumber = -1,
            GridId = MonitorInfoResponse?.GridId ?? -1,
            DetachedViewId = viewId,
            LayoutSetting = (GetCurrentTab()?.GetLayout()) ??
                            VmdcVmsRescuer.GetViewName(LayoutTemplateKeys.Basic_Layout_1),
            ClientMachineName = System.Environment.MachineName,
            Id = MonitorInfoResponse?.Id ?? Guid.Empty.ToString(),
            IsEnable = MonitorInfoResponse?.IsEnable ?? false,
            IsAutoLayout = MonitorInfoResponse?.IsAutoLayout ?? false,
            VmdcExtraData = new VmdcMonitorExtraData()
            {
                IsVmdc = false,
                Isdeleted = false,
                SubscriberId = MonitorInfoResponse?.Id ?? Guid.Empty.ToString(),
                WindowState = new VmdcWindowState()
                {
                    IsMainMonitor = isMainMonitor,
                    CreatedOn = MonitorInfoResponse?.VmdcExtraData?.GetWindowState()?.CreatedOn ?? DateTime.Now
                }
            }
        };
    }

    /// <summary>
    /// Reports true without doing any work.
    /// </summary>
    public bool Execute() => true;

    /// <summary>
    /// Passes the flag to the selected tab; a tab must be selected.
    /// </summary>
    public void HandleMaximized(bool? isMaximized)
    {
        GetCurrentTab().HandleMaximized(isMaximized);
    }

    /// <summary>
    /// Passes the cascade flag to the selected tab, and does nothing when no tab is selected.
    /// </summary>
    public void NotifyVmdcState(bool cascade = false)
    {
        GetCurrentTab()?.NotifyVmdcState(cascade);
    }
}
