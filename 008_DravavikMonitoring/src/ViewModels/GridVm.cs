/*
 * Lays out monitoring resources in a grid of cells, each held by a ResourceContainerVm, and routes
 * commands to them. The indexer is the central access path: reading a cell grows the collection on
 * demand, reuses containers left over from a previous layout, and completes IsLayoutLoaded once
 * the container count matches the template's cell count. PLC commands address cells by a 1-based
 * LayoutItemNumber, and VMDC messages by a 1-based CellId or a 0-based GridId; both are passed on
 * mostly to the video resource in the addressed cell. GetState and LoadState save and restore the
 * cell contents, and LoadState waits for the first non-empty resource stream before it places
 * anything. Deferred work is batched with Rx throttles: old containers are disposed 1 second after
 * the last reuse, and a pending MonitoringResourceContainerVm is spread over cells 250 ms after
 * the grid stops growing.
 */
#nullable disable

namespace Dravavik.Monitoring.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Common.Contracts;
using Common.Contracts.PLC;
using Common.Helpers;
using Common.Models;
using Common.Models.App;
using Common.Models.PLC.Commands;
using Common.Models.Resources;
using Common.Models.VMDC;
using CommandType = Common.Models.VMDC.CommandType;
using Common.UI.Contracts;
using Common.UI.Helpers;
using Common.UI.Model;
using Common.UI.ViewModels;
using Persistence;
using Prism.Ioc;
using Vmdc;
using ViewResourceVm = Common.UI.ViewModels.ViewResourceVm;

public class GridVm : ModuleVmBase, IPersistenceAware<GridVmState>, IControlUserAction, IPLCCommandHandler, IDetachableVm, IVmdcResource
{
    /// <summary>
    /// Raised with the current container count after a pending MonitoringResourceContainerVm has
    /// been spread over the cells by ProcessMrvm.
    /// </summary>
    public event Action<int> MrvmLoaded;
    
    /// <summary>
    /// When true, the indexer creates new empty containers for an index past the end. When false,
    /// such reads return null, unless a previous layout still has a container for that index.
    /// </summary>
    protected bool _autoAddPlayers = true;
    
    /// <summary>
    /// A prebuilt message that HandleAtNextLevel sends to every container when sync mode is on,
    /// before it forwards the actual notification.
    /// </summary>
    private readonly Common.Models.VMDC.VmdcMessage _closeFloatingPlayer = new() {
        VmdcCommand = VmdcCommands.CloseFloatingPlayer,
    };

    protected ISystemLogger _logger;
    
    /// <summary>
    /// A trigger stream for ProcessMrvm. Each OnNext restarts the 250 ms throttle, so a burst of
    /// indexer growth leads to a single placement pass.
    /// </summary>
    private readonly Subject<object> _deleteMrvmRequestStream = new();

    /// <summary>
    /// Holds the resource-stream subscriptions made by LoadState, and is disposed together with the
    /// grid.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// Completed by the indexer once the container count equals the template cell count. Dispose
    /// cancels it, so awaiters of IsLayoutLoaded get a cancellation if the layout never filled.
    /// </summary>
    private readonly TaskCompletionSource _tcs = new();
    
    /// <summary>
    /// The throttled subscription on _deleteMrvmRequestStream. It is non-null only while a pending
    /// MonitoringResourceContainerVm waits to be placed, which stops ProcessMrvm from subscribing
    /// twice.
    /// </summary>
    private IDisposable _disposable;
    
    private IPlayerService _playerService;

    protected readonly IResourceService _resourceService;

    private readonly IVmdcService _vmdcService;
    
    /// <summary>
    /// This stream and the subscription below exist only while containers taken over from
    /// PreviousResourceContainerVmCollection wait for the 1-second cleanup. Both are reset to null
    /// afterwards, so the next reuse creates them again.
    /// </summary>
    private Subject<object> _deletePrevRequestStream;

    private IDisposable _deletePrevRequestSubscription;

    private bool _isSyncMode;

    /// <summary>
    /// Cached cell count of TemplateKey; -1 means it has not been computed yet. The indexer fills
    /// it on first use, so TemplateKey must be set before cells are read.
    /// </summary>
    private int _layoutCells = -1;

    /// <summary>
    /// A MonitoringResourceContainerVm that arrived while the grid had no containers. It is kept
    /// until the indexer creates cells, then spread over them by ProcessMrvm.
    /// </summary>
    private MonitoringResourceContainerVm _mrvm;

    /// <summary>
    /// Resolves the resource and VMDC services from the Prism container. The logger and the player
    /// service stay unset on this path.
    /// </summary>
    public GridVm()
    {
        _resourceService = ContainerLocator.Container.Resolve<IResourceService>();
        _vmdcService = ContainerLocator.Container.Resolve<IVmdcService>();        
    }

    /// <summary>
    /// Uses the supplied resource service and resolves the VMDC service and the player service from
    /// the container. The logger is obtained under ModuleName.
    /// </summary>
    public GridVm(IResourceService resourceService)
    {
        _resourceService = resourceService;

        _vmdcService = ContainerLocator.Container.Resolve<IVmdcService>();
        
        _logger = _loggerFactory.GetSystemLogger(ModuleName);
        
        _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
    }

    public bool BlockResourceMove { get; set; }

    public Guid? ContainerId { get; set; }

    public DataFabric DataFabric { get; set; }

    public ResourceContainerVm FirstPlayer { get; set; }

    public string GroupId { get; set; }

    /// <summary>
    /// Saved state handed to the grid before it is populated. ProcessViewResource compares its
    /// CellStates by position to decide whether a view item may fill a cell.
    /// </summary>
    public GridVmState InitialState { get; set; }

    public bool InPreview { get; set; }

    /// <summary>
    /// Completes when the indexer first sees as many containers as the template has cells, and is
    /// cancelled by Dispose.
    /// </summary>
    public Task IsLayoutLoaded => _tcs.Task;

    public bool IsSyncMode
    {
        get => _isSyncMode;
        set => SetProperty(ref _isSyncMode, value);
    }

    public bool IsVmdcResource { get; set; }

    /// <summary>
    /// Containers from the layout that was shown before. The indexer moves them back into the
    /// current collection by position and disposes what is left after a one-second quiet period.
    /// </summary>
    public List<ResourceContainerVm> PreviousResourceContainerVmCollection { get; set; }

    public List<ResourceContainerVm> ResourceContainerVmCollection { get; } = [];

    public string TemplateKey { get; set; }

    /// <summary>
    /// Reading a cell can change the grid. If index i is past the end, the indexer either reuses
    /// containers from the previous layout or appends new empty ones. It may also complete
    /// IsLayoutLoaded. Cell-addressed handlers therefore pass 1-based ids minus one and rely on
    /// this growth. The setter replaces an existing slot only, so the index must already be within
    /// Count.
    /// </summary>
    public ResourceContainerVm this[int i]
    {
        get
        {
            if (ResourceContainerVmCollection.Count < i + 1)
            {
                // Reuse takes priority over creating new containers whenever the previous layout
                // reaches index i.
                if (PreviousResourceContainerVmCollection is not null && PreviousResourceContainerVmCollection.Count >= i + 1)
                {
                    // ElementAtOrDefault returns null for positions past the end, so missing
                    // positions are filled by appending the old container and nulling its old
                    // slot. For example, with Count 2 and i 4, slots 2, 3 and 4 are taken from the
                    // previous list, and slots 0 and 1 are left there.
                    for (var k = 0; k <= i; k++)
                    {
                        if (ResourceContainerVmCollection.ElementAtOrDefault(k) is null)
                        {
                            ResourceContainerVmCollection.Add(PreviousResourceContainerVmCollection[k]);
                            PreviousResourceContainerVmCollection[k] = null;
                        }
                    }

                    // Only one cleanup subscription exists at a time; later reuses just push
                    // another value into the same stream.
                    if (_deletePrevRequestSubscription is null)
                    {
                        _deletePrevRequestStream = new();
                        // Throttle fires one second after the last reuse. It then announces the
                        // new layout over VMDC, disposes the old containers that were not taken
                        // (taken ones were nulled, hence the ?.), empties the list, tears down
                        // this stream and subscription, and saves state.
                        _deletePrevRequestSubscription = _deletePrevRequestStream.ObserveOn(Scheduler.Default).Throttle(TimeSpan.FromSeconds(1)).Subscribe(v =>
                        {
                            NotifyChangeVmdcLayout();
                            
                            PreviousResourceContainerVmCollection.ForEach(a => a?.Dispose());
                            
                            PreviousResourceContainerVmCollection.Clear();
                            
                            _deletePrevRequestStream.Dispose();
                            
                            _deletePrevRequestStream = null;
                            
                            _deletePrevRequestSubscription?.Dispose();
                            
                            _deletePrevRequestSubscription = null;

                            SaveState();
                        });
                    }

                    _deletePrevRequestStream.OnNext(null);
                }
                else if (_autoAddPlayers)
                {
                    // Appends exactly the missing count, numbered 1-based after the current last
                    // cell. With Count 2 and i 4, Range(1, 3) adds three containers with
                    // LayoutCellNum 3, 4 and 5.
                    Enumerable.Range(1, i - ResourceContainerVmCollection.Count + 1).ToList().ForEach(v =>
                    {
                        var rvm = GetResourceContainerVm();
                        rvm.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                        ResourceContainerVmCollection.Add(rvm);
                    });

                    // New cells exist now, so a MonitoringResourceContainerVm that was waiting for
                    // an empty grid can be placed. ProcessMrvm throttles this, so repeated growth
                    // triggers only one placement.
                    if (_mrvm != null)
                    {
                        ProcessMrvm();
                    }
                }
                else
                {
                    return null;
                }
            }

            // Pads only while the collection is still shorter than i + 1. A null slot inside the
            // list does not start the loop, because k begins at Count.
            if (ResourceContainerVmCollection.ElementAtOrDefault(i) == null)
            {
                for (var k = ResourceContainerVmCollection.Count; k <= i; k++)
                {
                    var rvm = GetResourceContainerVm();
                    rvm.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                    ResourceContainerVmCollection.Add(rvm);
                }
            }

            if (_layoutCells == -1)
            {
                _layoutCells = LayoutHelper.GetCellCount(TemplateKey);
            }

            // Completion runs on the thread pool, so continuations awaiting IsLayoutLoaded do not
            // run inside this getter. TrySetResult makes later matches harmless.
            if (ResourceContainerVmCollection.Count == _layoutCells && _layoutCells > 0)
            {
                Task.Run(() => _tcs.TrySetResult());
            }

            return ResourceContainerVmCollection[i];
        }

        set => ResourceContainerVmCollection[i] = value;
    }

    /// <summary>
    /// Returns whether the resource was taken. An empty grid gets a first container for it. A map
    /// that is already shown highlights a non-map sender instead of adding a copy. Otherwise the
    /// first container with a null ResourceVm receives it. VMDC containers start with an
    /// EmptyResourceVm, so they never count as free here.
    /// </summary>
    public bool AccomodateResource(ResourceActionModel resourceActionModel)
    {
        if (!ResourceContainerVmCollection.Any())
        {
            var rvm = GetResourceContainerVm();
            rvm.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
            ResourceContainerVmCollection.Add(rvm);
            rvm.ResourceVm = resourceActionModel.Data;
            return true;
        }

        if (resourceActionModel.Data is MapResourceVm)
        {
            // Matches on the model Id of the resource being dropped. The highlight applies only
            // when the existing cell holds a MapResourceVm.
            if (ResourceContainerVmCollection.FirstOrDefault(v => (v.ResourceVm as ResourceVm)?.ResourceModel.Id == resourceActionModel.Data.ResourceModel.Id)?.ResourceVm is MapResourceVm mrvm)
            {
                if (resourceActionModel.Sender is not MapResourceVm)
                {
                    mrvm.HighlightOnMap(resourceActionModel.Sender.ResourceModel.Id);
                    
                    return true;
                }
            }
        }

        var container = ResourceContainerVmCollection.FirstOrDefault(v => v.ResourceVm == null);

        if (container != null)
        {
            container.ResourceVm = resourceActionModel.Data;

            return true;
        }

        return false;
    }

    public void AddResource(IMonitoringResource resourceVm, int? index = null)
    {
        ProcessResource(resourceVm, index);

        RaisePropertyChanged(string.Empty);
    }

    /// <summary>
    /// Containers without a resource count as already loaded, so this waits only for cells that
    /// have a resource.
    /// </summary>
    public async Task AwaitContentLoad()
    {
        if (ResourceContainerVmCollection == null)
        {
            await Task.Yield();

            return;
        }

        await Task.WhenAll(ResourceContainerVmCollection.Select(v => v.ResourceVm?.AwaitContentLoad() ?? Task.CompletedTask).ToList());
    }

    public virtual void CloseAllPlayers()
    {
        if (ResourceContainerVmCollection != null && ResourceContainerVmCollection.Any())
        {
            ResourceContainerVmCollection.ToList().ForEach(v => v.DisposeResource());
        }
    }

    /// <summary>
    /// Marks the grid disposed first, then disposes and unhooks every container, drops the
    /// LoadState subscriptions, and cancels IsLayoutLoaded before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
        IsDisposed = true;

        RemoveAllResources();

        _subscriptions?.Dispose();

        ContainerId = null;
        
        _tcs.TrySetCanceled();

        base.Dispose();
    }

    public void DisposeResourceAt(int index)
    {
        if (index >= 0 && index < ResourceContainerVmCollection.Count)
        {
            ResourceContainerVmCollection[index]?.DisposeResource();
        }
    }

    /// <summary>
    /// Skips cells whose resource is not a ResourceVm, and cells whose export comes back null.
    /// </summary>
    public List<ExportResourceVm> GetExportableResource() => [.. ResourceContainerVmCollection.Select(v => v.ResourceVm is ResourceVm vm ? vm.GetExportableVm() : null).Where(s => s != null)];

    /// <summary>
    /// The first player is the first cell whose resource is an AVBaseResourceVm, so audio or video
    /// counts and maps or images do not.
    /// </summary>
    public virtual ResourceContainerVm GetFirstPlayer() => ResourceContainerVmCollection?.FirstOrDefault(x => x.ResourceVm is AVBaseResourceVm);

    public IMonitoringResource GetSelectedResource() => ResourceContainerVmCollection.FirstOrDefault(v => (v.ResourceVm as VmdcResourceVm)?.IsSelected ?? false)?.ResourceVm;

    /// <summary>
    /// Builds the persisted shape. With a ContainerId, ResourceStates holds just that id and the
    /// per-cell states go to CellStates; without one, the per-cell states are the ResourceStates
    /// themselves.
    /// </summary>
    public GridVmState GetState()
    {
        var state = new GridVmState
        {
            TemplateKey = TemplateKey,
            HasContainer = ContainerId.HasValue,
        };

        if (ContainerId.HasValue)
        {
            state.ResourceStates = [new ResourceState { Id = ContainerId }];
        }

        var rsList = new List<ResourceState>();

        // TileNumber is 1-based and keeps gaps. If the middle of three cells returns no state, the
        // saved tiles are 1 and 3, and LoadState puts them back in cells 0 and 2.
        for (var k = 0; k < ResourceContainerVmCollection.Count; k++)
        {
            var rs = ResourceContainerVmCollection[k].GetState();
            if (rs != null)
            {
                rs.TileNumber = k + 1;

                rsList.Add(rs);
            }
        }

        if (state.HasContainer)
        {
            state.CellStates = rsList;
        }
        else
        {
            state.ResourceStates = rsList;
        }

        return state;
    }

    /// <summary>
    /// Keeps one entry per container, including null for empty cells, so list positions match cell
    /// positions.
    /// </summary>
    public List<VmdcResourcePayload> GetVmdcResourcePayloadList() => ResourceContainerVmCollection?.Select(v => v.ResourceVm?.GetVmdcResourcePayload()).ToList();

    public void HandleChangePlayerState(bool isActivated)
    {
        ResourceContainerVmCollection.ForEach(v =>
        {
            if (v.ResourceVm is AVBaseResourceVm avBase)
            {
                avBase.ChangePlayerState(isActivated);
            }
        });
    }

    /// <summary>
    /// PLC commands are matched by runtime type, and types that are not listed are ignored.
    /// </summary>
    public virtual void HandlePlcCommand(BaseCommand command)
    {
        switch (command)
        {
            case SelectLayoutCommand selectLayoutCommand:
                HandleMinMaxCommand(selectLayoutCommand);
                break;

            case SelectLayoutItemCommand selectLayoutItemCommand:
                HandleSelectLayoutItem(selectLayoutItemCommand);
                break;

            case StartStopCameraCommand startStopCameraCommand:
                HandleStartStopCamera(startStopCameraCommand);
                break;

            case StopMonitorCommand stopMonitorCommand:
                HandleStopMonitor(stopMonitorCommand);
                break;

            case ClearMonitorCommand clearMonitorCommand:
                HandleClearMonitor(clearMonitorCommand);
                break;

            case MovePTZCommand movePtzCommand:
                HandleMovePTZ(movePtzCommand);
                break;

            case StopPTZCommand stopPtzCommand:
                HandleStopPTZ(stopPtzCommand);
                break;

            case ChangeSpeedCommand changeSpeedCommand:
                HandlePlaySpeed(changeSpeedCommand);
                break;

            case PausePlayCommand pausePlayCommand:
                HandlePausePlay(pausePlayCommand);
                break;

            case PlaySingleFrameCommand playSingleFrameCommand:
                HandleSingleFrame(playSingleFrameCommand);
                break;

            case QuickPlaybackCommand quickPlaybackCommand:
                HandleQuickPlay(quickPlaybackCommand);
                break;

            case GotoPresetCommand gotToPresetCommand:
                HandleGoToPreset(gotToPresetCommand);
                break;
        }
    }

    /// <summary>
    /// VMDC commands that are not listed are ignored. DropResource here uses the payload-only
    /// overload of HandleDropResources.
    /// </summary>
    public virtual void HandleVmdcCommands(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        switch (vmdcMessage.VmdcCommand)
        {
            default:
                return;

            case VmdcCommands.VmdcPlayerStatus:
                HandleVmdcPlayerStatusCommand(vmdcMessage);
                break;

            case VmdcCommands.DropResource:
                HandleDropResources(vmdcMessage.VmdcPayload as VmdcResourcePayload);
                break;

            case VmdcCommands.PlayerStateRequest:
                HandlePlayerStateRequest(vmdcMessage);
                break;

            case VmdcCommands.VmdcPlayerState:
                HandleVmdcPlayerStateCommand(vmdcMessage);
                break;

            case VmdcCommands.PlayFromTime:
                HandlePlayFromTime(vmdcMessage);
                break;

            case VmdcCommands.StopPlayer:
                HandleVmdcStopPlayer(vmdcMessage);
                break;

            case VmdcCommands.ToggleMaskRequest:
                HandleToggleMaskRequest(vmdcMessage);
                break;

            case VmdcCommands.ToggleDigitalZoom:
                HandleToggleDigitalZoom(vmdcMessage);
                break;

            case VmdcCommands.MaskingChanged:
                HandleRequestMaskingChange(vmdcMessage);
                break;

            case VmdcCommands.View360Change:
                HandleView360ChangeChange(vmdcMessage);
                break;

            case VmdcCommands.SwitchToLive:
                HandleSwitchToLiveCommand(vmdcMessage);
                break;

            case VmdcCommands.BookMarkUpdated:
                HandleBookMarkUpdatedCommand(vmdcMessage);
                break;

            case VmdcCommands.LoopInfoUpdated:
                HandleLoopInfoUpdatedCommand(vmdcMessage);
                break;

            case VmdcCommands.ResourceStateRequest:
                HandleResourceStateRequest(vmdcMessage);
                break;
        }
    }

    /// <summary>
    /// Participant updates affect the whole grid. Every other notification is routed by GridId,
    /// which is a 0-based position in the collection, unlike the 1-based CellId used elsewhere.
    /// </summary>
    public void HandleVmdcNotifications(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcCommand == VmdcCommands.ParticipantsUpdated)
        {
            HandleParticipantsUpdated(vmdcMessage);

            return;
        }

        if (!ValidateGridId(vmdcMessage.VmdcPayload.GridId))
        {
            return;
        }

        var container = ResourceContainerVmCollection[vmdcMessage.VmdcPayload.GridId];

        if (container?.ResourceVm is VmdcResourceVm resourceVm)
        {
            resourceVm.HandleVmdcNotifications(vmdcMessage);
        }
    }

    /// <summary>
    /// Restoration waits for the first resource-stream emission that is not empty, takes it once,
    /// and matches saved states to models by Id. The PauseStateSave flag is set and cleared around
    /// the subscription call only, which may return before the callback runs.
    /// </summary>
    public void LoadState(GridVmState state)
    {
        if (RunContext is not null)
        {
            RunContext.PauseStateSave = true;
        }

        _subscriptions.Add(_resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
        {
            // Saved states whose Id has no model stay in this list with a null Item2. They are not
            // placed, but the maximized lookup below still uses them.
            var resourceContainers = state.ResourceStates.Select(rs => (rs, v.FirstOrDefault(vv => vv.Id == rs.Id))).ToList();

            var container = resourceContainers.Where(m => m.Item2 != null).Select(o => (o.rs, o.Item2.GetResourceVm())).ToList();

            // When no placed state has a tile number, states fill cells 0, 1, 2 in order.
            // Otherwise TileNumber - 1 is used, for example tiles 2 and 5 go to cells 1 and 4, and
            // the indexer grows the grid to reach them.
            var isNotContained = container.All(p => p.rs.TileNumber == 0);

            for (var k = 0; k < container.Count; k++)
            {
                var (rs, rvm) = container[k];

                var rc = this[isNotContained ? k : rs.TileNumber > 0 ? rs.TileNumber - 1 : 0];

                // by default a vmdc container is a resource player which does not have rendering state 
                // until it is set to an actual resource. it cannot be handled like other resource container.
                if (!rc.IsVmdcResource)
                {
                    rvm?.Activate();
                }

                // The resource takes the container's VMDC flag, so VMDC cells keep their resources
                // marked the same way.
                rvm.IsVmdcResource = rc.IsVmdcResource;

                rc.ResourceVm = rvm;

                rc.LoadState(rs);
            }

            // Restores maximization from a saved state that had no matching resource, by loading
            // that state into its own tile.
            var maximized = resourceContainers.Where(r => r.Item2 == null && (r.rs.IsMaximized ?? false)).Select(k => k.rs).FirstOrDefault();

            if (maximized != null)
            {
                this[maximized.TileNumber > 0 ? maximized.TileNumber - 1 : 0].LoadState(maximized);
            }
        }));

        if (RunContext is not null)
        {
            RunContext.PauseStateSave = false;
        }
    }

    public void NotifyVmdcState(bool cascade = false)
    {
        ResourceContainerVmCollection?.ForEach(v => (v.ResourceVm as ResourceVm)?.NotifyVmdcState(cascade));
    }

    public void NotifyVmdcStateRequest(VmdcStatusRequestPayload requestPayload)
    {
        ResourceContainerVmCollection?.ForEach(v => (v.ResourceVm as ResourceVm)?.RequestResourceState(requestPayload));
    }

    public virtual void OnBeforeDetaching()
    {
        ResourceContainerVmCollection?.ForEach(v => (v?.ResourceVm as IDetachableVm)?.OnBeforeDetaching());
    }

    /// <summary>
    /// Marks the resource with the grid's VMDC flag, then picks a placement path by runtime type.
    /// C# rejects a case that an earlier case already fully covers, so the specific cases must come
    /// before ResourceVm. Only the audio path receives meta as a target index. A
    /// MonitoringResourceContainerVm is placed on the thread pool without being awaited.
    /// </summary>
    public void ProcessResource(IMonitoringResource resource, object meta = null)
    {
        resource.IsVmdcResource = IsVmdcResource;
        
        switch (resource)
        {
            case ViewResourceVm vrm:
                ProcessViewResource(vrm);
    
                break;
    
            case AudioResourceVm aRvm:
                ProcessResourceVm(aRvm, meta);
                
                break;
                
            case MonitoringResourceContainerVm mrvm:
                _ = Task.Run(async () => await ProcessResourceContainerVm(mrvm, meta));
                break;
    
            case VmdcResourceVm vdRm:
                ProcessResourceVm(vdRm);
    
                break;
    
            case ResourceVm rvm:
                ProcessResourceVm(rvm);

                break;

        }
    }

    /// <summary>
    /// Placement-level VMDC notifications are handled here. Anything else is forwarded to the
    /// addressed cell through HandleAtNextLevel.
    /// </summary>
    public void ProcessVmdcNotifications(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        switch (vmdcMessage.VmdcCommand)
        {
            case VmdcCommands.StopPlayer:
                HandleVmdcRemoveResourceNotification(vmdcMessage);
                break;

            case VmdcCommands.CloseAllPlayer:
                CloseAllPlayers();
                break;

            case VmdcCommands.DropResource:
                HandleDropResources(vmdcMessage);
                break;

            case VmdcCommands.SwapResource:
                HandleSwapResources(vmdcMessage);
                break;

            case VmdcCommands.CellResized:
                HandleCellResized(vmdcMessage);
                break;

            default:
                HandleAtNextLevel(vmdcMessage);
                break;
        }
    }

    public void RemoveResource(ResourceContainerVm containerVm)
    {
        ResourceContainerVmCollection.Remove(containerVm);

        RaisePropertyChanged(string.Empty);
    }

    public void ResetLayout()
    {
        ResourceContainerVmCollection?.ForEach(vm => vm.ResetLayout());
    }

    public void SelectResource(IMonitoringResource resource)
    {
        ResourceContainerVmCollection.ForEach(v =>
        {
            if (v.ResourceVm is ISelectableResource isr)
            {
                isr.IsSelected = v.ResourceVm == resource;
            }
        });
    }

    /// <summary>
    /// Moves content from the old grid into this one for the first min(CellCount, old count) cells.
    /// For example, CellCount 4 with 6 old containers transfers cells 0 to 3. Each old slot is then
    /// nulled, so disposing the old grid later skips containers whose content was handed over.
    /// </summary>
    internal void ProcessResourceOnChangeLayout(GridVm gridVm, Common.Models.VMDC.VmdcMessage v)
    {
        if (v.VmdcPayload is not VmdcChangeLayoutPayload clPayload)
        {
            return;
        }

        var minCelCount = Math.Min(clPayload.CellCount, gridVm.ResourceContainerVmCollection.Count);

        for (var k = 0; k < minCelCount; k++)
        {
            var rc = this[k];

            var rsc = gridVm.ResourceContainerVmCollection[k];

            // A payload that carries resources wins. The old container is disposed and the cell is
            // filled from the payload entry whose CellId is k + 1, matched on both resource id and
            // type. Without a list, the old container's resource is moved across as it is.
            if (clPayload.VmdcResourcePayloadList is not null && clPayload.VmdcResourcePayloadList.Any())
            {
                rsc?.Dispose();

                var state = clPayload.VmdcResourcePayloadList.FirstOrDefault(p => p is not null && p.CellId == k + 1);

                if (state != null)
                {
                    var rm = _resourceService.ResourceStreamModels.FirstOrDefault(l => l.Id == state.ResourceId && l.ResourceType == state.ResourceType);

                    var rvm = rm != null ? rm.GetResourceVm() : null;

                    if (rvm != null)
                    {
                        rvm.IsVmdcResource = true;

                        rc.ResourceVm = rvm;
                    }
                }
            }
            else
            {
                rc.ResourceVm = rsc.ResourceVm;
            }

            gridVm.ResourceContainerVmCollection[k] = null;
        }
    }

    /// <summary>
    /// Moves every resource from the other grid position by position, growing this grid through the
    /// indexer where needed, and nulls the old slots.
    /// </summary>
    internal void UpdateResourcesOnIndexChanged(GridVm gridVm)
    {
        var count = gridVm.ResourceContainerVmCollection.Count;

        for (var k = 0; k < count; k++)
        {
            var rc = this[k];

            var rsc = gridVm.ResourceContainerVmCollection[k];

            rc.ResourceVm = rsc.ResourceVm;

            gridVm.ResourceContainerVmCollection[k] = null;
        }
    }

    /// <summary>
    /// New containers copy the grid's flags and context. VMDC grids put in an EmptyResourceVm
    /// placeholder, so a VMDC cell never has a null ResourceVm and is not picked by searches for
    /// free cells.
    /// </summary>
    protected virtual ResourceContainerVm GetResourceContainerVm()
    {
        var resourceContainerVm = new ResourceContainerVm
        {
            BlockResourceMove = BlockResourceMove,
            DataFabric = DataFabric,
            IsVmdcResource = IsVmdcResource,
            ResourceVm = IsVmdcResource ? new EmptyResourceVm() : null,
            RunContext = RunContext
        };

        resourceContainerVm.ResourceSwappedEvent += ResourceContainer_ResourceSwappedEvent;
        // Swapping is allowed only when neither container is tagged as audio.
        resourceContainerVm.CanSwap = WhenTargetIsNotAudio;

        return resourceContainerVm;
    }

    /// <summary>
    /// The cell check uses IsCellInLayout, so a cell past the current count but inside the template
    /// is accepted, and the indexer creates it. An unknown resource id is answered with a
    /// NoOperation message instead.
    /// </summary>
    protected virtual void HandleDropResources(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is not VmdcResourcePayload vmdcPayload || !IsCellInLayout(vmdcPayload.CellId))
        {
            return;
        }

        var resourceVm = GetResourceVm(vmdcPayload.ResourceId);

        if (resourceVm == null)
        {
            NotifyNoOperation();

            return;
        }

        resourceVm.VmdcPermissions = vmdcPayload.VmdcPermissions;

        switch (vmdcPayload.ResourceType)
        {
            // Multi-sensor resources are resolved and given permissions, but they are not placed
            // in any cell.
            case ResourceType.MultiSensor:
                
                break;

            case ResourceType.Video:
            case ResourceType.Audio:
                var rcv = this[vmdcPayload.CellId - 1];

                (resourceVm as VideoResourceVm)?.SetPlayerState(vmdcPayload.VmdcPlayerPayload as VmdcPlayerExtendedPayload);

                rcv.DisposeResource();

                rcv.ResourceVm = resourceVm;

                break;

            case ResourceType.Map:
            case ResourceType.View:
            case ResourceType.Image:
            case ResourceType.VmdcPlayer:
                var mrc = this[vmdcPayload.CellId - 1];
                mrc.DisposeResource();
                mrc.ResourceVm = resourceVm;
                
                break;
        }
    }

    /// <summary>
    /// Accepts a cell that already exists, or, when the payload names a layout, a cell within the
    /// template. After placing the resource, it echoes DropResource back only if a monitor grid id
    /// exists and the resource is online. A null DataFabric or MonitorInfoResponse makes the lifted
    /// comparison with -1 false, so nothing is sent in that case.
    /// </summary>
    protected virtual void HandleDropResources(VmdcResourcePayload vmdcResource)
    {
        if (ValidateCellId(vmdcResource) || (!string.IsNullOrWhiteSpace(vmdcResource.LayoutId) && IsCellInLayout(vmdcResource.CellId)))
        {
            var resource = _resourceService.ResourceStreamModels.FirstOrDefault(vv => vv.Id == vmdcResource.ResourceId);

            var resourceVm = resource.GetResourceVm();

            if (resourceVm != null)
            {
                var rc = this[vmdcResource.CellId - 1];

                rc.DisposeResource();

                rc.ResourceVm = resourceVm;

                if (DataFabric?.MonitorInfoResponse?.GridId > -1 && !resource.IsOffline)
                {
                    rc.VmdcResourceCommand(resourceVm, VmdcCommands.DropResource);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the addressed cell's resource through its ChangeResourceCommand, as a drag-and-drop
    /// would. The cell is selected 500 ms later on the thread pool, after the change has had time
    /// to apply.
    /// </summary>
    protected virtual void HandleStartStopCamera(StartStopCameraCommand c)
    {
        if (c.LayoutItemNumber - 1 < ResourceContainerVmCollection.Count)
        {
            var resourceVm =
                _resourceService.ResourceStreamModels.FirstOrDefault(vv => vv.Id == c.ResourceId).GetResourceVm();

            var rvm = this[c.LayoutItemNumber - 1];

            rvm.DisposeResource();
            
            var drs = new DraggableResource
            {
                MonitoringResource = resourceVm,
            };

            if (rvm.ChangeResourceCommand.CanExecute(drs))
            {
                rvm.ChangeResourceCommand.Execute(drs);
            }

            _ = Task.Run(async () =>
            {
                await Task.Delay(500);

                rvm.IsSelected = true;
            });
        }
    }

    /// <summary>
    /// VMDC grids keep the RunContext their containers were created with. Other grids pass the new
    /// context down to every cell.
    /// </summary>
    protected override void OnRunContextChanged()
    {
        base.OnRunContextChanged();

        if (!IsVmdcResource)
        {
            ResourceContainerVmCollection.ForEach(v => v.RunContext = RunContext);
        }
    }

    /// <summary>
    /// Places the items of a saved view into cells, using the position of each item's LayoutItemId
    /// inside the view's layout as the cell index. Missing models, audio channels and removed
    /// channels are skipped. If no layout matches the view's LayoutId, nothing is placed and state
    /// is not saved.
    /// </summary>
    protected virtual void ProcessViewResource(ViewResourceVm vrm)
    {
        var layout = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == vrm.ResourceModel.LayoutId);

        if (layout is null)
        {
            return;
        }

        var items = vrm.ResourceModel.ViewItems;

        if (items != null)
        {
            items.ToList().ForEach(v =>
            {
                var resourceModel = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == v.ResourceId);

                if (resourceModel == null || resourceModel.GetResourceVmType() == typeof(AudioResourceVm) || resourceModel.IsRemovedChannel())
                {
                    return;
                }

                // FindIndex gives -1 when the layout has no such item, and that item is skipped. A
                // layout without LayoutItems falls back to cell 0.
                var index = layout.LayoutItems?.ToList().FindIndex(l => l.Id == v.LayoutItemId) ?? 0;

                var grantAccess = true;

                // When initial state exists for this cell, it wins. For example, if CellStates[2]
                // holds another resource id, the view item meant for index 2 is not placed.
                if (index >= 0 && InitialState?.CellStates != null && InitialState.CellStates.Count > index)
                {
                    grantAccess = InitialState.CellStates[index].Id == v.ResourceId;
                }

                if (index >= 0 && grantAccess)
                {
                    var resourceContainerVm = this[index];

                    if (resourceContainerVm is null)
                    {
                        return;
                    }

                    var resourceVm = ResourceHelper.GetResourceVm(resourceModel, _logger, false);

                    resourceVm?.Activate();

                    resourceContainerVm.ResourceVm = resourceVm;

                    var videoResourceVm = resourceVm as VideoResourceVm;

                    // Only video resources take the grid's hidden flag; every other type is shown.
                    resourceContainerVm.ResourceVm.IsHidden = videoResourceVm != null && IsHidden;

                    if (videoResourceVm != null && v?.Settings != null)
                    {
                        // Item1 of the view tokens, when present, is a preset that is applied
                        // right after the video is placed.
                        var commands = v.GetViewTokens();
                        if (commands.Item1 != null)
                        {
                            videoResourceVm.HandleGoToPreset(commands.Item1);
                        }
                    }

                    resourceVm.RunningInContainer = true;
                }
            });
        }

        SaveState();
    }

    /// <summary>
    /// Looks up the model by id and marks the resulting view model as a VMDC resource. Returns null
    /// when no model matches.
    /// </summary>
    private ResourceVm GetResourceVm(Guid resourceId)
    {
        var resource = _resourceService.ResourceStreamModels?.FirstOrDefault(vv => vv.Id == resourceId);

        var resourceVm = resource?.GetResourceVm();

        if (resourceVm != null)
        {
            resourceVm.IsVmdcResource = true;
        }

        return resourceVm;
    }

    /// <summary>
    /// In sync mode every container first gets the close-floating-player message, so only the
    /// addressed cell's player stays floating after the forward.
    /// </summary>
    private void HandleAtNextLevel(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (resourcePayload.VmdcPlayerPayload?.IsSyncModeOn ?? false)
            {
                ResourceContainerVmCollection.ForEach(v => v?.HandleVmdcNotifications(_closeFloatingPlayer));
            }
            
            this[resourcePayload.CellId - 1].HandleVmdcNotifications(vmdcMessage);
        }
    }

    private void HandleBookMarkUpdatedCommand(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleBookMarkUpdatedCommand(resourcePayload);
            }
        }
    }

    /// <summary>
    /// Forwards the resize to the addressed cell, then closes popups on the resources of the
    /// containers whose LayoutCellNum differs from CellId - 1.
    /// </summary>
    private void HandleCellResized(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        var payload = vmdcMessage.VmdcPayload;
    
        if (payload is not VmdcResourcePayload resourcePayload || !ValidateCellId(resourcePayload))
        {
            return;
        }

        this[resourcePayload.CellId - 1].HandleVmdcNotifications(vmdcMessage);

        ResourceContainerVmCollection.Where(v => v.LayoutCellNum != resourcePayload.CellId - 1).Select(v => v.ResourceVm).ToList().ForEach(v => v?.ClosePopups());
    }

    /// <summary>
    /// Works on a snapshot. Each cell is deselected, emptied, and reports StopPlayer with no
    /// resource.
    /// </summary>
    private void HandleClearMonitor(ClearMonitorCommand c)
    {
        ResourceContainerVmCollection.ToList().ForEach(v =>
        {
            v.IsSelected = false;
            v.DisposeResource();
            v.VmdcResourceCommand(null, VmdcCommands.StopPlayer);
        });
    }

    private void HandleGoToPreset(GotoPresetCommand g)
    {
        if (g.LayoutItemNumber - 1 < ResourceContainerVmCollection.Count)
        {
            if (this[g.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleGoToPreset(g.PresetNumber);
            }
        }
    }

    private void HandleLoopInfoUpdatedCommand(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleLoopInfoUpdatedCommand(resourcePayload);
            }
        }
    }

    /// <summary>
    /// Min/max toggles the currently selected cell only. Nothing happens when no cell is selected.
    /// </summary>
    private void HandleMinMaxCommand(SelectLayoutCommand s)
    {
        var rs = ResourceContainerVmCollection.FirstOrDefault(v => v.IsSelected);

        rs?.SetMinMaxLayout();
    }

    private void HandleMovePTZ(MovePTZCommand m)
    {
        if (!IsCellInLayout(m.LayoutItemNumber))
        {
            return;
        }

        if (this[m.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
        {
            if (vrm.CanShowPtzPanControl)
            {
                // PLC speeds are scaled to fractions by float division, so PanSpeed 50 becomes
                // 0.5f. This is applied only when the video allows PTZ panning.
                vrm.ExecutePlcPanTiltZoomCommand(new PanTilt { X = m.PanSpeed / 100f, Y = m.TiltSpeed / 100f }, m.ZoomSpeed / 100f);
            }
        }
    }

    /// <summary>
    /// Syncs VMDC participant cells with the received list in three passes over a snapshot of the
    /// existing participant containers. Removed participants are disposed, new ones are placed at
    /// their Index, and kept ones are renamed. A kept participant whose Index no longer equals its
    /// GridId is rebuilt and moved.
    /// </summary>
    private void HandleParticipantsUpdated(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        var updatedParticipants = (vmdcMessage.VmdcPayload as VmdcParticipantsPayload).ParticipantList;

        var existingVms = ResourceContainerVmCollection.Where(v => v.ResourceVm is VmdcResourceVm).ToList();
        
        existingVms.Where(v => !updatedParticipants.Any(k => k.Id == (v.ResourceVm as VmdcResourceVm).Id)).ToList().ForEach(v =>
        {
            v.DisposeResource();
        });

        updatedParticipants.Where(v => !existingVms.Any(k =>
            k.ResourceVm is VmdcResourceVm resourceVm && v.Id == resourceVm.Id)).ToList().ForEach(
            v =>
            {
                var vm = VmdcResourceVm.GetResourceVm(v, _resourceService);
                vm.MonitorInfoResponse = DataFabric.MonitorInfoResponse;
                // Underscores in monitor names become spaces, so "Monitor_1" is shown as "Monitor
                // 1".
                vm.DisplayName = v.MonitorName.Replace("_", " ");

                ProcessResourceVm(vm);
            });

        existingVms.ForEach(v =>
        {
            var resource = updatedParticipants.FirstOrDefault(p =>
                v.ResourceVm is VmdcResourceVm resourceVm && p.Id == resourceVm.Id);

            if (resource is not null)
            {
                var vm = v.ResourceVm as VmdcResourceVm;

                vm.DisplayName = resource.MonitorName.Replace("_", " ");
                
                if (vm.Index != resource.GridId)
                {
                    // Containers whose index matches no participant's GridId are disposed after
                    // the new resource has taken over the old grid's content, and before it is
                    // placed at its new Index.
                    var containers = existingVms.Where(k =>
                        !updatedParticipants.Any(p => p.GridId == (k.ResourceVm as VmdcResourceVm).Index)).ToList();

                    var newResource = VmdcResourceVm.GetResourceVm(resource, _resourceService);
                    newResource.MonitorInfoResponse = vm.MonitorInfoResponse;
                    newResource.VmdcState = vm.VmdcState;

                    newResource.DisplayName = resource.MonitorName.Replace("_", " ");

                    newResource.UpdateVmdcResourceOnIndexChanged(vm.GridVm);

                    containers?.ForEach(a => a.DisposeResource());
                    
                    ProcessResourceVm(newResource);
                }
            }
        });
    }

    private void HandlePausePlay(PausePlayCommand p)
    {
        if (p.LayoutItemNumber - 1 < ResourceContainerVmCollection.Count)
        {
            if (this[p.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandlePlcPausePlay();
            }
        }
    }

    private void HandlePlayerStateRequest(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourceRequestPayload resourcePayload && ValidateCellId(resourcePayload))
        {
            var icv = this[resourcePayload.CellId - 1];
            // Answers only if the video instance in the cell has the same hash code as the
            // HashCode in the container's current state, so a request is not answered by a
            // different resource instance.
            if (icv?.ResourceVm is VideoResourceVm vrm && vrm.GetHashCode() == icv.GetState().HashCode)
            {
                vrm.HandlePlayerStateRequestCommand(resourcePayload);
            }
        }
    }

    private void HandlePlayFromTime(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcPlayFromTimePayload timePayload && ValidateCellId(timePayload))
        {
            if (this[timePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleVmdcPlayFromTime(timePayload);
            }
        }
    }

    /// <summary>
    /// This check is the same bound as the "- 1 &lt;" form in the other PLC handlers: items 1 to
    /// Count pass.
    /// </summary>
    private void HandlePlaySpeed(ChangeSpeedCommand c)
    {
        if (c.LayoutItemNumber <= ResourceContainerVmCollection.Count)
        {
            if (this[c.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandlePlcPlaySpeed(c.Speed);
            }
        }
    }

    private void HandleQuickPlay(QuickPlaybackCommand q)
    {
        if (q.LayoutItemNumber - 1 < ResourceContainerVmCollection.Count)
        {
            if (this[q.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandlePlcQuickPlay(q.Duration, q.Speed);
            }
        }
    }

    private void HandleRequestMaskingChange(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleRequestMaskingChange(resourcePayload);
            }
        }
    }

    private void HandleResourceStateRequest(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourceRequestPayload resourcePayload && ValidateCellId(resourcePayload))
        {
            var icv = this[resourcePayload.CellId - 1];
            if (icv?.ResourceVm is VideoResourceVm vrm && vrm.GetHashCode() == icv.GetState().HashCode)
            {
                vrm.HandleStateRequestCommand(resourcePayload);
            }
        }
    }

    /// <summary>
    /// Keeps a single selection: every cell is cleared before the addressed one is selected.
    /// </summary>
    private void HandleSelectLayoutItem(SelectLayoutItemCommand s)
    {
        if (!IsCellInLayout(s.LayoutItemNumber))
        {
            return;
        }

        ResourceContainerVmCollection.ForEach(v => v.IsSelected = false);
        this[s.LayoutItemNumber - 1].IsSelected = true;
    }

    private void HandleSingleFrame(PlaySingleFrameCommand f)
    {
        if (f.LayoutItemNumber - 1 < ResourceContainerVmCollection.Count)
        {
            if (this[f.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandlePlcSingleFrame(f.Direction);
            }
        }
    }

    private void HandleStopMonitor(StopMonitorCommand c)
    {
        if (c.LayoutItemNumber - 1 < ResourceContainerVmCollection.Count)
        {
            var rs = this[c.LayoutItemNumber - 1];

            rs.IsSelected = false;
            rs.DisposeResource();
            rs.VmdcResourceCommand(null, VmdcCommands.StopPlayer);
        }
    }

    private void HandleStopPTZ(StopPTZCommand sp)
    {
        if (!IsCellInLayout(sp.LayoutItemNumber))
        {
            return;
        }

        if (this[sp.LayoutItemNumber - 1].ResourceVm is VideoResourceVm vrm)
        {
            if (vrm.CanShowPtzPanControl)
            {
                vrm.ExecutePtzStopMove();
            }
        }
    }

    /// <summary>
    /// Both cells must already exist; the larger of the two 1-based ids decides this. The resources
    /// are then exchanged through a temporary, and the containers stay in place.
    /// </summary>
    private void HandleSwapResources(Common.Models.VMDC.VmdcMessage v)
    {
        var swapPlayload = v.VmdcPayload as VmdcSwapResourcePlayload;

        if (Math.Max(swapPlayload.CellId, swapPlayload.SwapCellId) - 1 < ResourceContainerVmCollection.Count)
        {
            var targetVm = this[swapPlayload.SwapCellId - 1];

            var currentVm = this[swapPlayload.CellId - 1];

            var temp = currentVm.ResourceVm;

            currentVm.ResourceVm = targetVm.ResourceVm;

            targetVm.ResourceVm = temp;
        }
    }

    private void HandleSwitchToLiveCommand(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleSwitchToLiveCommand(resourcePayload);
            }
        }
    }

    private void HandleToggleDigitalZoom(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleToggleDigitalZoom(resourcePayload);
            }
        }
    }

    private void HandleToggleMaskRequest(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleToggleMaskRequest(resourcePayload);
            }
        }
    }

    private void HandleView360ChangeChange(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleView360ChangeChange(resourcePayload);
            }
        }
    }

    private void HandleVmdcPlayerStateCommand(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleVmdcPlayerStateCommand(resourcePayload);
            }
        }
    }

    private void HandleVmdcPlayerStatusCommand(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            if (this[resourcePayload.CellId - 1]?.ResourceVm is VideoResourceVm vrm)
            {
                vrm.HandleVmdcPlayerCommand(resourcePayload);
            }
        }
    }

    private void HandleVmdcRemoveResourceNotification(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            this[resourcePayload.CellId - 1]?.DisposeResource();
        }
    }

    private void HandleVmdcStopPlayer(Common.Models.VMDC.VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcPayload is VmdcResourcePayload resourcePayload && ValidateCellId(resourcePayload))
        {
            var layout = this[resourcePayload.CellId - 1];
            layout.DisposeResource();
            layout.VmdcResourceCommand(null, VmdcCommands.StopPlayer);
        }
    }

    /// <summary>
    /// Announces the current layout id and cell count to VMDC only when notifications are not
    /// suppressed and the monitor has a grid id. Before sending, it updates the shared
    /// MonitorInfoResponse: LayoutSetting is set from the template and the VMDC extra-data flags
    /// are reset. Fabric subscribers are then asked to send.
    /// </summary>
    private void NotifyChangeVmdcLayout()
    {
        if (DataFabric is not null && !DataFabric.SuppressVmdcNotifications)
        {
            if (DataFabric.MonitorInfoResponse is not null && DataFabric.MonitorInfoResponse.GridId > -1)
            {
                var message = new Common.Models.VMDC.VmdcMessage
                {
                    CommandType = CommandType.Update,
                    VmdcCommand = VmdcCommands.ChangeLayout,
                    VmdcPayload = new VmdcChangeLayoutPayload
                    {
                        GridId = DataFabric.MonitorInfoResponse.GridId,
                        LayoutId = TemplateKey,
                        ViewId = DataFabric.MonitorInfoResponse.DetachedViewId,
                        Id = DataFabric.MonitorInfoResponse.Id,
                        CellCount = ResourceContainerVmCollection.Count,
                    }
                };

                var monitorInfoResponse = DataFabric.MonitorInfoResponse;

                monitorInfoResponse.LayoutSetting = TemplateKey.GetViewName();
                monitorInfoResponse.VmdcExtraData ??= new VmdcMonitorExtraData();
                monitorInfoResponse.VmdcExtraData.IsVmdc = false;
                monitorInfoResponse.VmdcExtraData.Isdeleted = false;
                monitorInfoResponse.VmdcExtraData.IsDisabled = "false";

                _vmdcService.Notify(message, monitorInfoResponse);

                DataFabric.Notify(new FabricContent { FabricAction = FabricAction.Send });
            }
        }
    }

    /// <summary>
    /// Tells VMDC that a drop request was not carried out, so the other side is not left waiting
    /// for a placement.
    /// </summary>
    private void NotifyNoOperation()
    {
        if (DataFabric is not null && !DataFabric.SuppressVmdcNotifications && DataFabric.MonitorInfoResponse is not null)
        {
                var message = new Common.Models.VMDC.VmdcMessage
                {
                    CommandType = CommandType.Update,
                    VmdcCommand = VmdcCommands.NoOperation,
                    VmdcPayload = new VmdcPayload
                    {
                        MonitorId = MonitorId,
                        Id = DataFabric.MonitorInfoResponse.Id,
                        GridId = DataFabric.MonitorInfoResponse.GridId,
                        ViewId = DataFabric.MonitorInfoResponse.DetachedViewId,
                    }
                };

                _vmdcService.Notify(message, null);
        }
    }

    /// <summary>
    /// Sets up the throttled subscription once and pushes a trigger. After 250 ms without new
    /// triggers, it places the pending resources, clears _mrvm, removes itself, and raises
    /// MrvmLoaded with the final count.
    /// </summary>
    private void ProcessMrvm()
    {
        if (_disposable == null)
        {
            _disposable = _deleteMrvmRequestStream.ObserveOn(Scheduler.Default).Throttle(TimeSpan.FromMilliseconds(250)).Subscribe(async _ =>
            {
                await ProcessResourceContainerVm(_mrvm, null);
                
                _mrvm = null;
                _disposable?.Dispose();
                _disposable = null;
                
                MrvmLoaded?.Invoke(ResourceContainerVmCollection.Count);
            });
        }

        _deleteMrvmRequestStream.OnNext(null);
    }

    /// <summary>
    /// An empty grid cannot take the resources yet, so they are kept in _mrvm until the indexer
    /// creates cells. Otherwise the resources fill consecutive cells, starting at the meta
    /// container's position, or at its LayoutCellNum - 1 if it is not in the list. For example,
    /// start 2 with 5 cells and 4 resources fills cells 2 to 4 with resources 0 to 2. The 300 ms
    /// pause spaces out the activations.
    /// </summary>
    private async Task ProcessResourceContainerVm(MonitoringResourceContainerVm mrvm, object meta)
    {
        var resources = mrvm.Resources;
        
        if (resources == null || resources.Count == 0)
        {
            return;
        }

        if (ResourceContainerVmCollection.Count == 0)
        {
            _mrvm = mrvm;
        }
        else
        {
            var index = 0;
            
            if (meta is ResourceContainerVm rc)
            {
                var indx = ResourceContainerVmCollection.IndexOf(rc);
                
                if (indx > -1)
                {
                    index = indx;
                }
                else if (rc.LayoutCellNum > 0)
                {
                    index = rc.LayoutCellNum - 1;
                }
            }

            for (int k = index, j = 0; k < ResourceContainerVmCollection.Count && j < mrvm.Resources.Count; k++, j++)
            {
                ResourceContainerVmCollection[k].DisposeResource();
                var resourceVm = ResourceHelper.GetResourceVm(mrvm.Resources[j].ResourceModel, _logger, false);

                resourceVm?.Activate();

                ResourceContainerVmCollection[k].ResourceVm = resourceVm;
                
                await Task.Delay(300);
            }
        }
    }

    /// <summary>
    /// Uses the participant's Index as a 0-based cell, and the indexer creates cells up to it when
    /// needed.
    /// </summary>
    private void ProcessResourceVm(VmdcResourceVm vmdc)
    {
        var i = vmdc.Index;

        var rvm = this[i];

        rvm.ResourceVm = vmdc;
    }

    /// <summary>
    /// Resources that skip rendering or have no model are ignored. Without meta, the resource goes
    /// into the first free cell; if no cell is free, the first cell is emptied and reused, and only
    /// an empty grid gets a new container. Meta must parse as an integer index. An index past the
    /// end appends one container at the next position rather than at that index, and non-integer
    /// meta places nothing but still saves state.
    /// </summary>
    private void ProcessResourceVm(ResourceVm rvm, object meta = null)
    {
        if (rvm.SkipRendering || rvm.ResourceModel == null)
        {
            return;
        }

        if (meta == null)
        {
            var container = ResourceContainerVmCollection.FirstOrDefault(v => v.ResourceVm == null);

            if (container == null)
            {
                container = ResourceContainerVmCollection.FirstOrDefault();
                container?.DisposeResource();
            }

            if (container == null)
            {
                container = GetResourceContainerVm();
                container.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                ResourceContainerVmCollection.Add(container);
            }

            container.ResourceVm = rvm;
        }
        else
        {
            if (int.TryParse(meta.ToString(), out var index))
            {
                ResourceContainerVm rcvTemp;

                if (index < ResourceContainerVmCollection.Count)
                {
                    rcvTemp = ResourceContainerVmCollection[index];
                }
                else
                {
                    rcvTemp = GetResourceContainerVm();
                    rcvTemp.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                    ResourceContainerVmCollection.Add(rcvTemp);
                }

                rcvTemp.ResourceVm = rvm;                
            }
        }      
        
        // Saves through the StateService directly, so VMDC grids are saved here as well, unlike
        // the SaveState helper.
        RunContext?.StateService.SaveState();
    }

    /// <summary>
    /// Works on a snapshot so disposal cannot disturb the loop. Null slots left by layout transfers
    /// are skipped, and swap handlers are detached before the list is emptied.
    /// </summary>
    private void RemoveAllResources()
    {
        if (ResourceContainerVmCollection != null && ResourceContainerVmCollection.Any())
        {
            ResourceContainerVmCollection.ToList().ForEach(v =>
            {
                if (v != null)
                {
                    v.Dispose();
                    v.ResourceSwappedEvent -= ResourceContainer_ResourceSwappedEvent;
                }
            });

            ResourceContainerVmCollection.Clear();
        }
    }

    private void ResourceContainer_ResourceSwappedEvent(object sender, ResourceContainerVm e)
    {
    }

    /// <summary>
    /// Only non-VMDC grids persist their state.
    /// </summary>
    private void SaveState()
    {
        if (!IsVmdcResource)
        {
            RunContext?.SaveState();
        }
    }

    /// <summary>
    /// Accepts 1-based CellIds of existing cells only, so with 4 containers the valid ids are 1 to
    /// 4.
    /// </summary>
    private bool ValidateCellId(Common.Models.VMDC.VmdcPayload vmdcPayload) => vmdcPayload.CellId > 0 && ResourceContainerVmCollection.Count > vmdcPayload.CellId - 1;

    /// <summary>
    /// Accepts 0-based positions, so with 4 containers the valid ids are 0 to 3.
    /// </summary>
    private bool ValidateGridId(int gridId) => gridId > -1 && gridId < ResourceContainerVmCollection.Count;

    /// <summary>
    /// Also accepts cells that do not exist yet but fit the template. For example, a 9-cell
    /// template with 4 containers accepts cell 7, and the indexer then grows the grid.
    /// </summary>
    private bool IsCellInLayout(int cellId) => cellId > 0 && (cellId <= ResourceContainerVmCollection.Count || cellId <= LayoutHelper.GetCellCount(TemplateKey));

    private bool WhenTargetIsNotAudio(ResourceContainerVm container1, ResourceContainerVm container2)
    {
        return container1.Tag != typeof(AudioResourceVm) && container2.Tag != typeof(AudioResourceVm);
    }
}
