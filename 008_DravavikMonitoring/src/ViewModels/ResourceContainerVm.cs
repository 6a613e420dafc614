/*
 * Holds one cell of a monitoring grid: the tile placed in it, its maximize and toggle layout
 * state, and the commands that drop, swap and remove tiles. Assigning ResourceVm configures the
 * tile, starts a local tile that is not yet running, stamps the time it was added and saves state.
 * When the DataFabric takes part in VMDC, changes are published through IVmdcMonitoringService,
 * and State-type messages also trigger a fabric Save. Incoming VMDC messages go either to
 * HandleResize or to the tile. One cancellation source, used by loading, dropping, swapping and
 * disposal, governs a timed removal of the tile.
 */
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using CommandType = Dravavik.Common.Models.VMDC.CommandType;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.ViewModels.Vmdc;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Persistence;

namespace Dravavik.Monitoring.ViewModels;

public class ResourceContainerVm : ModuleVmBase, IPersistenceAware<ResourceState>, IControlUserAction, IVmdcResource
{
    /// <summary>
    /// When true, the drop and swap commands cannot execute and the remove command returns without
    /// acting.
    /// </summary>
    private bool _blockResourceMove;
    public StateHelper _toggleLayout = StateHelper.None;
    private DelegateCommand<DraggableResource> _changeResourceCommand;
    private DateTime _resourceVmAddedOn = DateTime.MinValue;
    private bool _isMaximized;
    private bool _isSelected;
    private IMonitoringResource _resourceVm;
    /// <summary>
    /// Raised only for the duration of a swap, so the ResourceVm setters on both cells skip their
    /// per-tile NotifyVmdcState and a single Swap message is sent instead.
    /// </summary>
    private bool _suppressVmdcNotif;
    private DelegateCommand<ResourceContainerVm> _swapResourceCommand;
    /// <summary>
    /// Cancels the timed disposal scheduled by LoadState; a drop, a swap and DisposeResource all
    /// cancel it so the timer cannot later dispose a different tile.
    /// </summary>
    private CancellationTokenSource? _cts;
    private string _emptyPlaceholderText;
    private readonly IVmdcMonitoringService _vmdcMonitoringService;

    public ResourceContainerVm()
    {
        // Resolved from the Prism container at construction, so the service must be registered
        // before any cell is created.
        _vmdcMonitoringService = ContainerLocator.Container.Resolve<IVmdcMonitoringService>();
        EmptyPlaceholderText = "Drag and drop your camera here";
        // Built once here because the ResourceVm setter hands this same instance to every tile
        // placed in the cell.
        RemoveCommand = new DelegateCommand<ResourceVm>(ExecuteRemoveCommand, CanExecuteRemoveVideoControlCommand);
    }

    public event EventHandler<ResourceContainerVm>? ResourceSwappedEvent;

    public bool BlockResourceMove
    {
        get => _blockResourceMove;
        set => SetProperty(ref _blockResourceMove, value);
    }

    /// <summary>
    /// Supplied by the owner; while it is null, swapping is never enabled.
    /// </summary>
    public Func<ResourceContainerVm, ResourceContainerVm, bool> CanSwap { get; set; }
    public DelegateCommand<DraggableResource> ChangeResourceCommand => _changeResourceCommand ??= new DelegateCommand<DraggableResource>(ExecuteChangeResource, CanExecuteChangeResource);
    public DataFabric DataFabric { get; set; }

    public string EmptyPlaceholderText
    {
        get => _emptyPlaceholderText;
        set => SetProperty(ref _emptyPlaceholderText, value);
    }

    public bool IsMaximized
    {
        get => _isMaximized;
        // A local cell announces its new size to other participants as a Resize State message; a
        // cell mirroring a VMDC resource does not echo it back.
        set => SetProperty(ref _isMaximized, value, () =>
        {
            if (IsVmdcResource) return;
            VmdcResourceCommand(null, VmdcCommands.Resize, CommandType.State);
        });
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public DateTime ResourceVmAddedOn
    {
        get => _resourceVmAddedOn;
        set => SetProperty(ref _resourceVmAddedOn, value);
    }

    public bool IsVmdcResource { get; set; }
    public int LayoutCellNum { get; set; }
    public ICommand RemoveCommand { get; set; }

    public IMonitoringResource ResourceVm
    {
        get => _resourceVm;
        set
        {
            SetProperty(ref _resourceVm, value);
            if (_resourceVm != null)
            {
                // The tile receives the cell's number, remove command and fabric only at
                // assignment, so these must be set on the cell first; later changes to them are
                // not pushed to a tile already in place.
                _resourceVm.LayoutCellNum = LayoutCellNum;
                _resourceVm.RemoveCommand = RemoveCommand;
                _resourceVm.DataFabric = DataFabric;
                if (!_resourceVm.IsVmdcResource && _resourceVm is not EmptyResourceVm)
                {
                    // A tile placed here unstarted (a drop, a resource the tab hands on) starts here.
                    if (_resourceVm is ResourceVm { IsActivated: false } placed) placed.Activate();
                    // False only during ExecuteSwapResource.
                    if (!_suppressVmdcNotif)
                    {
                        (_resourceVm as ResourceVm).NotifyVmdcState(false);
                    }
                }
                ResourceVmAddedOn = DateTime.Now;
            }
            else
            {
                ResourceVmAddedOn = DateTime.MinValue;
            }
            // Runs on every assignment, including null, so removals and each half of a swap are
            // persisted.
            SaveState();
        }
    }

    private void SaveState()
    {
        // VMDC-mirrored cells are not saved through the local run context.
        if (IsVmdcResource) return;
        RunContext?.SaveState();
    }

    protected override void OnRunContextChanged()
    {
        base.OnRunContextChanged();

        if (IsVmdcResource) return;
        // Only tiles of type ResourceVm take the run context; other tile types are left unchanged.
        if (ResourceVm is ResourceVm resourceVm) resourceVm.RunContext = RunContext;
    }

    public DelegateCommand<ResourceContainerVm> SwapResourceCommand => _swapResourceCommand ??= new DelegateCommand<ResourceContainerVm>(ExecuteSwapResource, CanExecuteSwapResource);

    public object Tag { get; set; }

    public StateHelper ToggleLayout
    {
        get => _toggleLayout;
        set => SetProperty(ref _toggleLayout, value);
    }

    public override void Dispose()
    {
        base.Dispose();
        DisposeResource();
    }

    public void DisposeResource()
    {
        // Cancelling first stops a pending LoadState timer. Setting ResourceVm to null then goes
        // through the setter, which resets the added time and saves state.
        _cts?.Cancel();
        _cts = null;
        ResourceVm?.Dispose();
        ResourceVm = null;
    }

    public ResourceState GetState()
    {
        // An empty cell, or a tile that is not a ResourceVm, yields a null Id and a HashCode of 0.
        var state = new ResourceState()
        {
            Id = (ResourceVm as ResourceVm)?.ResourceModel?.Id,
            HashCode = (ResourceVm as ResourceVm)?.GetHashCode() ?? 0,
            IsMaximized = IsMaximized
        };

        return state;
    }

    public void HandleVmdcNotifications(VmdcMessage vmdcMessage)
    {
        if (vmdcMessage.VmdcCommand == VmdcCommands.Resize)
        {
            HandleResize(vmdcMessage);
            return;
        }

        ResourceVm?.HandleVmdcNotifications(vmdcMessage);
    }

    public void LoadState(ResourceState state)
    {
        // A nonzero LifeSpan schedules the tile's disposal after that delay; any earlier schedule
        // is cancelled first.
        if (state != null && state.LifeSpan != 0)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // The token is captured so the check after the delay reads this schedule's source,
            // even if a later call has already replaced _cts.
            var thisCts = _cts;
            var context = SynchronizationContext.Current;
            _ = Task.Run(async () =>
            {
                await Task.Delay(state.LifeSpan);
                if (context != null)
                {
                    // Posted back to the loading thread, so the resource is disposed and the
                    // property changes are raised there.
                    context.Post(_ => { if (!thisCts.IsCancellationRequested) DisposeResource(); }, null);
                }
                else if (!thisCts.IsCancellationRequested)
                {
                    DisposeResource();
                }
            });
        }

        // A VMDC cell restored as maximized toggles its layout once, 500 ms later, on a
        // thread-pool thread.
        if (state?.IsMaximized == true && IsVmdcResource)
        {
            _ = Task.Run(async () =>
            {
                await Task.Delay(500);
                SetMinMaxLayout();
            });
        }
    }

    public void ResetLayout()
    {
        ToggleLayout = StateHelper.None;
        // Setting this to false announces a Resize if the cell was maximized.
        IsMaximized = false;
    }

    public void SetMinMaxLayout()
    {
        ToggleLayout = StateHelper.ToggleState(ToggleLayout);
    }

    public void VmdcResourceCommand(ResourceVm? resourceVm, VmdcCommands vmdcCommand, CommandType commandType = CommandType.Command)
    {
        var dataFabric = DataFabric;
        // Nothing is sent unless the fabric takes part in VMDC and its notifications are not
        // suppressed.
        if (dataFabric is { SuppressVmdcNotifications: false, IsVmdcParticipant: true })
        {
            var vmdcResource = new VmdcResourcePayload()
            {
                MonitorId = MonitorId,
                CellId = LayoutCellNum,
                GridId = dataFabric.MonitorInfoResponse.GridId,
                Id = dataFabric.MonitorInfoResponse.Id,
                ViewId = dataFabric.MonitorInfoResponse.DetachedViewId,
                IsMaximized = IsMaximized
            };

            var vmdcMessage = new VmdcMessage()
            {
                VmdcCommand = vmdcCommand,
                CommandType = commandType,
                VmdcPayload = vmdcResource
            };

            switch (vmdcCommand)
            {
                // Remove and Resize carry only the cell's location and IsMaximized; every other
                // command also needs a non-null resourceVm for its id, type and permissions.
                case VmdcCommands.Remove:
                case VmdcCommands.Resize:
                    break;
                default:
                    vmdcResource.ResourceId = resourceVm.ResourceModel.Id;
                    vmdcResource.ResourceType = resourceVm.ResourceModel.ResourceType;
                    vmdcResource.VmdcPermissions = resourceVm.VmdcPermissions;
                    // Player state is attached only for video tiles; for other tiles it is null.
                    vmdcResource.VmdcPlayerPayload = (resourceVm as VideoResourceVm)?.GetPlayerStatePayload();
                    break;
            }
            _vmdcMonitoringService.Notify(vmdcMessage);

            // State messages describe the layout itself, so the fabric is also asked to save.
            if (commandType == CommandType.State)
            {
                dataFabric.Notify(new FabricContent()
                {
                    FabricAction = FabricAction.Save
                });
            }
        }
    }

    private bool CanExecuteChangeResource(DraggableResource parameter)
    {
        // Building the dropped resource is a side effect that runs each time the command's
        // availability is evaluated.
        parameter?.ConstructDroppedResource();
        var isLocalResource = parameter?.MonitoringResource is not IConfigResource and { IsVmdcResource: false } and (BrowserResourceVm or VideoResourceVm or AudioResourceVm or MapResourceVm or LPRResourceVm or FRResourceVm or VAXDoorResourceVm);
        // Local drops accept non-VMDC, non-config browser, video, audio, map, LPR, FR and door
        // tiles. VMDC drops accept a different set, which excludes audio and FR and adds view and
        // tour. For example, a VMDC AudioResourceVm is rejected, and so is a local ViewResourceVm.
        var isGroupResource = parameter?.MonitoringResource is { IsVmdcResource: true } and (BrowserResourceVm or VideoResourceVm or MapResourceVm or LPRResourceVm or VAXDoorResourceVm or ViewResourceVm or TourResourceVm);
        // A null parameter yields false.
        return BlockResourceMove == false && parameter?.MonitoringResource != null && (isLocalResource || isGroupResource) && ValidateAudio(parameter.MonitoringResource);
    }

    private bool CanExecuteRemoveVideoControlCommand(ResourceVm arg)
    {
        return true;
    }

    private bool CanExecuteSwapResource(ResourceContainerVm parameter)
    {
        return BlockResourceMove == false && CanSwap != null && CanSwap.Invoke(this, parameter);
    }

    private async void ExecuteChangeResource(DraggableResource parameter)
    {
        var monitoringResource = parameter.MonitoringResource as ResourceVm;
        if (monitoringResource.IsVmdcResource)
        {
            // The lifted comparison is false when the fabric or its response is null, and the VMDC
            // drop then falls through to local placement. Otherwise only an Add request is sent
            // and the current tile shows a spinner, while the cell keeps that tile.
            if (DataFabric?.MonitorInfoResponse?.GridId > -1)
            {
                (ResourceVm as ResourceVm)?.ShowProgressSpinner();
                VmdcResourceCommand(monitoringResource, VmdcCommands.Add, CommandType.Command);
                return;
            }
        }

        var vmdcResourceVm = ResourceVm as VmdcResourceVm;
        // A cell still bound to a VMDC resource in any state other than None ignores drops.
        if (vmdcResourceVm != null && vmdcResourceVm.VmdcState != VmdcState.None)
        {
            return;
        }

        _cts?.Cancel();
        ResourceVm?.Dispose();
        // Assignment after disposing the old tile lets the setter start the new one and notify
        // VMDC.
        ResourceVm = monitoringResource;

        #region log
        string message = "";
        // Chooses the audit text by resource type; for example, an NVRCamera named Lobby gives
        // "Started live video camera Lobby".
        switch (monitoringResource.ResourceModel.ResourceType)
        {
            case ResourceType.Audio:
                message = $"Started audio {monitoringResource.ResourceModel.Name}";
                break;
            case ResourceType.NVRCamera:
            case ResourceType.NVRExternalHosting:
                message = $"Started live video camera {monitoringResource.ResourceModel.Name}";
                break;
            default:
                message = $"Started viewing {monitoringResource.ResourceModel.Name}";
                break;
        }
        await monitoringResource._auditLogger.Log("MonitoringDrag_Drop", "Drag_Drop", "DeviceView", message);
        #endregion
    }

    private void ExecuteRemoveCommand(ResourceVm arg)
    {
        // The argument is ignored; whatever tile the cell holds is disposed.
        if (BlockResourceMove) return;
        DisposeResource();
        // The Remove notice is sent only when the fabric's monitor info has a GridId above -1.
        if (DataFabric?.MonitorInfoResponse?.GridId > -1)
        {
            VmdcResourceCommand(null, VmdcCommands.Remove, CommandType.State);
        }
    }

    private void ExecuteSwapResource(ResourceContainerVm parameter)
    {
        // Both cells' timers are cancelled so that neither pending disposal reaches the tile it
        // has just received.
        _cts?.Cancel();
        parameter._cts?.Cancel();
        parameter._suppressVmdcNotif = _suppressVmdcNotif = true;
        (ResourceVm, parameter.ResourceVm) = (parameter.ResourceVm, ResourceVm);
        parameter._suppressVmdcNotif = _suppressVmdcNotif = false;

        NotifyOnSwapResources(parameter);
    }

    private void HandleResize(VmdcMessage vmdcMessage)
    {
        // The layout is toggled only when the incoming IsMaximized differs from this cell's value;
        // if remote is true and local is false, it toggles.
        if (vmdcMessage.VmdcPayload.IsMaximized != IsMaximized)
        {
            SetMinMaxLayout();
        }
    }

    private void NotifyOnSwapResources(ResourceContainerVm parameter)
    {
        // The Swap message is sent only from local cells, only when fabric notifications are not
        // suppressed and only when the GridId is above -1. It names both cell numbers, and a
        // fabric Save follows.
        if (IsVmdcResource) return;
        var dataFabric = DataFabric;
        if (dataFabric is { SuppressVmdcNotifications: false })
        {
            var monitorInfoResponse = dataFabric.MonitorInfoResponse;
            if (monitorInfoResponse?.GridId > -1)
            {
                var vmdcMessage = new VmdcMessage()
                {
                    CommandType = CommandType.State,
                    VmdcCommand = VmdcCommands.Swap,
                    VmdcPayload = new VmdcSwapResourcePlayload()
                    {
                        GridId = DataFabric.MonitorInfoResponse.GridId,
                        ViewId = DataFabric.MonitorInfoResponse.DetachedViewId,
                        Id = DataFabric.MonitorInfoResponse.Id,
                        CellId = LayoutCellNum,
                        SwapCellId = parameter.LayoutCellNum
                    }
                };

                _vmdcMonitoringService.Notify(vmdcMessage);
                dataFabric.Notify(new FabricContent()
                {
                    FabricAction = FabricAction.Save
                });
            }
        }
    }

    private bool ValidateAudio(IMonitoringResource newResourceVm)
    {
        var audio = newResourceVm as AudioResourceVm;
        // A cell whose Tag is the AudioResourceVm type accepts only audio tiles. A rejected tile
        // is marked to skip rendering, and cells with any other Tag accept every tile.
        if (Tag == typeof(AudioResourceVm) && audio == null)
        {
            (newResourceVm as ResourceVm).SkipRendering = true;
            return false;
        }
        return true;
    }
}
