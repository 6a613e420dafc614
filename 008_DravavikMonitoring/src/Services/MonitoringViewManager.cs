/*
 * Creates, tracks and persists detached monitoring windows. _layoutMap holds each registered
 * MonitoringVm's LayoutInfo, _stateMap holds its ModuleState keyed by hash code, and
 * _underProcessing holds the monitor ids whose windows are being built. OnLogin reads cached
 * states and LoadState reopens them through ProcessState. UpdateState and MaterializeState keep
 * the maps current, and SaveState feeds a throttle into FinalizeSave, which writes the states to
 * the cache.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Persistence;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Persistence;
using Dravavik.Monitoring.ViewModels;
using Dravavik.Monitoring.Views;
using Point = System.Windows.Point;

namespace Dravavik.Monitoring.Services;

public class MonitoringViewManager : IViewManager
{
    public const string ModuleState = "MonitoringState";
    private readonly IUnityContainer _container;
    private readonly IViewService _viewService;
    private readonly ConcurrentDictionary<IPersistenceAware<MonitoringVmState>, LayoutInfo> _layoutMap = new();
    private readonly ConcurrentDictionary<int, ModuleState> _stateMap = new();
    /// <summary>
    /// Only the keys are read; every value stored is null.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _underProcessing = new();
    private IViewManager _viewManager;
    private readonly ICacheService _cacheService;
    /// <summary>
    /// Holds the cached states loaded at login that are waiting to be reopened. LoadState empties
    /// it, so FinalizeSave merges them only before that happens.
    /// </summary>
    private List<ModuleState> _moduleStates;
    private Subject<object> _subject = new();
    private readonly IVmdcMonitoringService _vmdcMonitoringService;

    public MonitoringViewManager(IViewManager viewManager, IViewService viewService, IUnityContainer container,
        ICacheService cacheService, IVmdcMonitoringService vmdcMonitoringService)
    {
        _container = container;
        _viewManager = viewManager;
        _viewService = viewService;
        _cacheService = cacheService;
        _vmdcMonitoringService = vmdcMonitoringService;
        _moduleStates = [];
        // Each tick restarts the 300 ms wait, so SaveState calls at 0, 100 and 200 ms yield a
        // single FinalizeSave near 500 ms.
        _subject
            .Throttle(TimeSpan.FromMilliseconds(300))
            .Subscribe(v => { FinalizeSave(); });
    }

    #region IViewManager Implementation

    /// <summary>
    /// The first call registers the view model, even with a null layout. Later calls with a null
    /// layout unregister it and free its monitor id, and calls with a non-null layout replace the
    /// stored one.
    /// </summary>
    public void UpdateState(object dataContext, LayoutInfo layoutInfo)
    {
        var vm = dataContext as MonitoringVm;
        if (_layoutMap.ContainsKey(vm))
        {
            if (layoutInfo == null)
            {
                _layoutMap.TryRemove(vm, out _);
                if (vm.MonitorInfoResponse?.Id != null)
                {
                    _underProcessing.TryRemove(vm.MonitorInfoResponse.Id, out _);
                }
            }
            else
            {
                _layoutMap[vm] = layoutInfo;
            }

            // ms is the object held in _stateMap, so the new layout goes into the next save.
            if (layoutInfo != null && _stateMap.TryGetValue(vm.GetHashCode(), out var ms))
            {
                ms.LayoutInfo = layoutInfo;
                SaveState();
            }
        }
        else
        {
            _layoutMap.TryAdd(vm, layoutInfo);
        }
    }

    /// <summary>
    /// Stores state only for a registered view model. Before storing, it drops entries with the
    /// same monitor id and, if the incoming id is set, entries that lack one. For example, entries
    /// A (no id) and B (id 7) are both removed when the incoming id is 7. TryAdd keeps any entry
    /// already stored under this hash.
    /// </summary>
    public void MaterializeState(object dataContext, object state)
    {
        var vm = dataContext as MonitoringVm;
        if (_layoutMap.ContainsKey(vm))
        {
            if (state is ModuleState ms)
            {
                _stateMap.Where(v =>
                    {
                        if (v.Value.MonitoringVmState?.MonitorInfoResponse?.Id == null
                            && ms.MonitoringVmState?.MonitorInfoResponse?.Id != null)
                        {
                            return true;
                        }

                        if (ms.MonitoringVmState?.MonitorInfoResponse?.Id == null)
                        {
                            return false;
                        }

                        return v.Value.MonitoringVmState?.MonitorInfoResponse?.Id ==
                               ms.MonitoringVmState?.MonitorInfoResponse?.Id;
                    })
                    .ToList()
                    .ForEach(s => _stateMap.TryRemove(s.Key, out _));

                _stateMap.TryAdd(vm.GetHashCode(), ms);
            }
        }
    }

    public LayoutInfo GetLayoutInfo(object dataContext)
    {
        var vm = dataContext as MonitoringVm;;
        if (dataContext != null && _layoutMap.TryGetValue(vm, out var layoutInfo))
        {
            return layoutInfo;
        }
        return null;
    }

    public void SaveState()
    {
        _subject.OnNext(new object());
    }

    private void FinalizeSave()
    {
        // Failures are swallowed, so that save is lost until the next SaveState.
        try
        {
            var moduleStates = _stateMap.Values.ToList();
            // A cached state is kept only if its monitor belongs to this machine and no open
            // window has already saved that id.
            var validState = _moduleStates.Where(v =>
                _vmdcMonitoringService.AllMachineSpecificMonitors.Any(m =>
                    m.MonitorInfo.Id == v.MonitoringVmState.MonitorInfoResponse?.Id)
                && moduleStates.All(m =>
                    m.MonitoringVmState?.MonitorInfoResponse?.Id !=
                    v.MonitoringVmState.MonitorInfoResponse?.Id)).ToList();
            moduleStates.AddRange(validState);
            _cacheService.SaveState(ModuleState, moduleStates, true);
        }
        catch (Exception)
        {
        }
    }

    public void ForceSaveState()
    {
    }

    /// <summary>
    /// Entries whose IsExcludedFromRTLD is null count as included. Clearing the list afterwards
    /// makes a repeat call do nothing until the next login.
    /// </summary>
    public void LoadState()
    {
        if (!_moduleStates.Any())
        {
            return;
        }

        _moduleStates
            .Where(v => !(v.IsExcludedFromRTLD ?? false))
            .ToList().ForEach(v =>
        {
            ProcessState(v.MonitoringVmState, v.LayoutInfo);
        });

        _moduleStates.Clear();
    }

    /// <summary>
    /// Returns without effect when the monitor id is missing, is already being processed, or is
    /// held by a registered view model, comparing ids without regard to case.
    /// </summary>
    public void ProcessState(object vmState, LayoutInfo layoutInfo)
    {
        var state = vmState as MonitoringVmState;
        var idToProcess = state.MonitorInfoResponse?.Id;

        if (idToProcess == null ||
            _underProcessing.ContainsKey(idToProcess) ||
            _layoutMap.Keys.Any(l => idToProcess.EqualsIgnoreCase((l as MonitoringVm)?.MonitorInfoResponse?.Id))) return;

        // Marking the id first stops a second call from opening a duplicate window; a null layout
        // in UpdateState, or OnLogout, clears the mark.
        _underProcessing.TryAdd(idToProcess, null);

        var monitorView = _container.Resolve<MonitoringView>();
        var monitorVm = _container.Resolve<MonitoringVm>();
        monitorVm.NotifyVmdcState();
        monitorVm.DisposeOnLogout = true;
        monitorVm.ShowResources = false;
        if (state != null)
            monitorVm.LoadState(state, true);
        monitorView.DataContext = monitorVm;
        _viewService.Show(monitorView, this, layoutInfo);
    }
    #endregion

    /// <summary>
    /// Moves one tab's view into a new monitoring window offset by 50 px; for example, screen
    /// position (100, 200) becomes (150, 250).
    /// </summary>
    public void Detach(IDetachableView view, IViewContainer viewContainer)
    {
        var monitorView = _container.Resolve<MonitoringView>();
        var monitorVm = _container.Resolve<MonitoringVm>();
        monitorVm.NotifyVmdcState();
        monitorVm.DisposeOnLogout = true;
        monitorVm.ShowResources = false;

        // Turning LoadItems off and clearing the items leaves the new window holding only the
        // detached tab.
        monitorVm.TabVm.LoadItems = false;
        monitorVm.TabVm.Items.Clear();
        var tabVm = view.DataContext as TabContentVm;
        monitorVm.TabVm.AddItems(tabVm);
        if (tabVm is TabContentAdminVm)
        {
            monitorVm.TabVm.IsVmdcView = true;
        }
        LayoutInfo layoutInfo = viewContainer.GetLayoutInfo();
        var nlayoutInfo = layoutInfo?.Clone();
        if (nlayoutInfo != null)
        {
            nlayoutInfo.Screen = new Point(nlayoutInfo.Screen.X + 50, nlayoutInfo.Screen.Y+50);

            // we don't want row & col span to interfere
            nlayoutInfo.Width = Double.NaN;
            nlayoutInfo.Height = Double.NaN;

            // default to show in original size
            nlayoutInfo.WinState = WinState.None;
            nlayoutInfo.IsMaximized = false;
        }

        monitorView.DataContext = monitorVm;
        _viewService.Show(monitorView, this, nlayoutInfo);

        // The new window is shown before the view is taken from its old container and attached to
        // it.
        viewContainer.Detach(view);
        monitorView.Attach(view);
    }

    public void Detach(string region)
    {
    }

    public bool IsDetached(IDetachableView view)
    {
        return false;
    }

    public void ReAttach(IDetachableView view, IViewContainer viewContainer)
    {
    }

    #region Login Handling

    private void Init()
    {
        _moduleStates = _cacheService.GetState<List<ModuleState>>(ModuleState, true) ?? [];
    }

    #endregion

    #region IModuleAware Implementation
    public void OnLogin()
    {
        Init();
    }

    /// <summary>
    /// Only the tracking maps are emptied; _moduleStates and the save throttle are left as they
    /// are.
    /// </summary>
    public void OnLogout()
    {
        _layoutMap.Clear();
        _stateMap.Clear();
        _underProcessing.Clear();
    }
    #endregion
}
