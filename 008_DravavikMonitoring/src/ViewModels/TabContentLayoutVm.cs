/*
 * Runs one monitoring tab that owns a video grid and an audio grid, and routes dropped resources,
 * PLC commands, VMDC messages and group actions (stop, sync, export) to them. Drops go through
 * ExecuteAddItem, then SkipProcessing, then Visit: Filler splits views and tours out of mixed
 * containers, and NonFiller rebuilds the video grid and dispatches by resource type. One
 * DataFabric instance per tab is handed to the grids built by the layout-building paths
 * (NonFiller, Layout_OnSelection, plain LoadState) and to the audio grid, so sync mode, monitor
 * info and fabric commands are shared between them. Layout and window state reach the VMDC service
 * through the Notify* methods, which report passive whenever a tour runs or no grid exists.
 * Dispose runs DoCleanUp first, then releases the subscriptions and the fabric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.VMDC;
using CommandType = Dravavik.Common.Models.VMDC.CommandType;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Constants;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Persistence;
using ResourceKeys = Dravavik.Monitoring.Constants.ResourceKeys;

namespace Dravavik.Monitoring.ViewModels
{
    public class TabContentLayoutVm : TabContentVm
    {
        /// <summary>
        /// Used both to build new grids and to look up resource models by id when drops, PLC
        /// commands and saved state refer to resources.
        /// </summary>
        protected IResourceService _resourceService;
        private readonly IAuditLogger _auditLogger;
        private readonly DialogVm _dialogVm;
        private readonly ISystemLogger _logger;
        private readonly IPlayerService _playerService;
        private readonly IVmdcMonitoringService _vmdcMonitoringService;
        private AudioGridVm _audioGridVm;
        /// <summary>
        /// When set, ChangeLayout cannot execute and SkipProcessing rejects every drop except
        /// views, tours and drops whose meta info reads "Skip".
        /// </summary>
        private bool _blockResourceMove;
        private DelegateCommand _changeLayout;
        private IExportService _exportService;
        private GridVm _gridVm;
        /// <summary>
        /// Mirrors whether the layout overlay is showing; ExecuteOverlayNotificationCommand sets
        /// it, and HandleMaximized and NotifyVmdcState read it to force a passive state or to
        /// suppress the cascade flag.
        /// </summary>
        private bool _isOverlayShown;
        private bool _isSyncMode;
        /// <summary>
        /// Holds a mixed container whose audio items wait until the video grid raises MrvmLoaded;
        /// HandleResourceContainerVm sets it and GridVm_MrvmLoaded consumes and clears it.
        /// </summary>
        private MonitoringResourceContainerVm _mrvm;
        private DelegateCommand<bool?> _overlayNotificationCommand;
        private TabContentViewVisitorVm _tabContentViewVisitor;
        private TabContentTourVisitorVm _tourVisitor;
        /// <summary>
        /// One fabric per tab, handed to each grid created by the layout-building paths and to the
        /// audio grid. Its CommandChannel is subscribed in the constructor, and it is disposed only
        /// in Dispose.
        /// </summary>
        protected DataFabric _dataFabric = new DataFabric();

        /// <summary>
        /// Raised only by RaiseActivateEvent, always with true.
        /// </summary>
        public event Action<bool> Activate;

        /// <summary>
        /// Raised by NonFiller with whether a tour visitor exists after a view or tour loads, and
        /// with true by NotifyTourState.
        /// </summary>
        public event Action<bool> NotifyTourLayout;

        public CatalogueVm CatalogueVm { get; set; } = new CatalogueVm();

        public ICommand AddLayoutCommand { get; set; }

        public AudioGridVm AudioGridVm
        {
            get
            {
                return _audioGridVm;
            }
            set
            {
                SetProperty(ref _audioGridVm, value);
            }
        }

        public override bool BlockResourceMove
        {
            get
            {
                return _blockResourceMove;
            }
            set
            {
                // Re-queries ChangeLayout so any bound control picks up the new blocking flag
                // immediately.
                SetProperty(ref _blockResourceMove, value, () => ChangeLayout?.RaiseCanExecuteChanged());
            }
        }

        /// <summary>
        /// Created lazily on first read. Running it pauses a running tour (passing the "False"
        /// string), opens the layout overlay dialog and then reports a passive VMDC state. Its
        /// availability follows CanExecuteChangeLayout.
        /// </summary>
        public DelegateCommand ChangeLayout => _changeLayout ?? (_changeLayout = new DelegateCommand(() =>
        {
            TourVisitor?.PauseTourCommand.Execute(bool.FalseString);
            DialogService.ShowDialog(_dialogVm);
            NotifyVmdPassiveState();
        }, CanExecuteChangeLayout));

        public GridVm GridVm
        {
            get
            {
                return _gridVm;
            }
            set
            {
                SetProperty(ref _gridVm, value);
            }
        }

        /// <summary>
        /// A tab counts as an alarm monitor only when monitor info exists and is enabled; with no
        /// monitor info it is false.
        /// </summary>
        public override bool IsAlarmMonitor => MonitorInfoResponse?.IsEnable ?? false;

        /// <summary>
        /// Lets NotifyVmdcState go on to a layout notification even when the tab has no video grid.
        /// </summary>
        public bool IsAlarmsTab { get; protected set; }

        public bool IsSyncMode
        {
            get
            {
                return _isSyncMode;
            }
            private set
            {
                SetProperty(ref _isSyncMode, value);
            }
        }

        /// <summary>
        /// The overlay sends true when it shows and false when it hides; a null value is treated as
        /// hidden.
        /// </summary>
        public DelegateCommand<bool?> OverlayNotificationCommand => _overlayNotificationCommand ?? (_overlayNotificationCommand = new DelegateCommand<bool?>(ExecuteOverlayNotificationCommand));

        public TabContentViewVisitorVm TabContentViewVisitor
        {
            get
            {
                return _tabContentViewVisitor;
            }
            set
            {
                SetProperty(ref _tabContentViewVisitor, value);
            }
        }

        public TabContentTourVisitorVm TourVisitor
        {
            get
            {
                return _tourVisitor;
            }
            set
            {
                // Subscribes the new visitor's deletion request so that deleting the tour asks for
                // this tab to be disposed; DisposeTabContentVisitor removes the handler.
                SetProperty(ref _tourVisitor, value, () =>
                {
                    if (TourVisitor != null)
                    {
                        TourVisitor.DeletionRequested += TabContentVisitor_DeletionRequested;
                    }
                });
            }
        }

        public TabContentLayoutVm(IDialogService dialogService, IResourceService resourceService, IAuthZService authZService, IVmdcMonitoringService vmdcMonitoringService)
        {
            // The overlay's selection (or cancel, with a null grid) is handled by
            // Layout_OnSelection.
            var overlayVm = new OverlayLayoutVm();
            overlayVm.OnSelection += Layout_OnSelection;
            // NaN width and height let the dialog size itself to the overlay content inside the
            // fixed margins.
            _dialogVm = new DialogVm() { Margin = new Thickness(250, 150, 250, 100), Width = double.NaN, Height = double.NaN, Content = overlayVm, CancelCommand = overlayVm.CancelCommand };
            _logger = _loggerFactory.GetSystemLogger(ModuleName);
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.MonitoringLogger);
            // Falls back to the container when no authorization service is injected; the player
            // service always comes from the container.
            _authZService = authZService ?? ContainerLocator.Container.Resolve<IAuthZService>();
            _resourceService = resourceService;
            DialogService = dialogService;
            _vmdcMonitoringService = vmdcMonitoringService;
            _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
            // The audio grid is created up front, so it exists for the tab's whole life, while the
            // video grid is created lazily. It gets the Tag held at construction; later changes
            // reach it through OnTagChanged.
            AudioGridVm = new AudioGridVm(_resourceService) { DataFabric = _dataFabric, Tag = Tag };
            AddLayoutCommand = new DelegateCommand<ViewCommandParameter<GridVm, DraggableResource>>(ExecuteAddItem);
            IsActiveChanged += TabContentLayoutVm_IsActiveChanged;
            Header = ResourceKeys.View;
            // Empty batches are filtered out so that an empty emission is not read as removal of
            // the tab's container. Both subscriptions land in _subscriptions and end in Dispose.
            _subscriptions.Add(_resourceService.ResourceStream.Where(v => v.Any()).Subscribe(ProcessRemovedResources));
            _subscriptions.Add(_dataFabric.CommandChannel.Subscribe(HandleFabricCommands));
        }

        /// <summary>
        /// With no grid yet, a default single-cell grid is created before the resource is handed to
        /// it. The result is the grid's own answer.
        /// </summary>
        public override bool AccomodateResource(ResourceActionModel resourceActionModel)
        {
            GridVm ??= new GridVm(_resourceService) { TemplateKey = LayoutTemplateKeys.Basic_Layout_1, RunContext = RunContext, Tag = Tag };
            return GridVm.AccomodateResource(resourceActionModel);
        }

        /// <summary>
        /// A missing grid contributes an already completed task, so this finishes once whichever
        /// grids exist have loaded.
        /// </summary>
        public async Task AwaitContentLoad()
        {
            var tasks = new Task[]
            {
                GridVm?.AwaitContentLoad() ?? Task.CompletedTask,
                AudioGridVm?.AwaitContentLoad() ?? Task.CompletedTask,
            };
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Sync is refused while a tour runs unpaused. For example, if the base allows it and a
        /// tour is running with IsTourPaused false, the result is false. Any other action follows
        /// the base rule alone.
        /// </summary>
        public override bool CanExecuteGroupActionCommand(string action)
        {
            return base.CanExecuteGroupActionCommand(action) && (action != GroupActions.Sync || !(TourVisitor != null) || TourVisitor.IsTourPaused);
        }

        public override void ChangePlayerState(bool isActivated)
        {
            GridVm?.HandleChangePlayerState(isActivated);
            AudioGridVm?.HandleChangePlayerState(isActivated);
        }

        /// <summary>
        /// Cleanup of grids and visitors runs first, while the subscriptions and fabric they may
        /// use still exist.
        /// </summary>
        public override void Dispose()
        {
            DoCleanUp();
            _subscriptions?.Dispose();
            _dataFabric?.Dispose();
            IsDisposed = true;
        }

        /// <summary>
        /// Records the overlay state, then reports only when the tab is active, takes part in VMDC
        /// and the value is non-null. A shown overlay or a missing grid gives passive; a hidden
        /// overlay with a grid gives active.
        /// </summary>
        public virtual void ExecuteOverlayNotificationCommand(bool? obj)
        {
            _isOverlayShown = obj ?? false;
            if (IsActive && IsVmdcParticipant && obj != null)
            {
                if (obj.Value || GridVm == null)
                {
                    NotifyVmdcState(VmdcState.Passive);
                    return;
                }
                NotifyVmdcState(VmdcState.Active);
            }
        }

        /// <summary>
        /// Converts the grid's template key to its VMDC view name; with no grid, null is passed to
        /// the converter.
        /// </summary>
        public override string GetLayout()
        {
            return VmdcVmsRescuer.GetViewName(GridVm?.TemplateKey);
        }

        /// <summary>
        /// Returns null only when both grids report no state, so a tour alone does not produce
        /// state. Otherwise the tour state is attached when a tour visitor exists.
        /// </summary>
        public override TabContentVmState GetState()
        {
            GridVmState gridVmState = GridVm?.GetState();
            AudioGridVmState audioGridVmState = AudioGridVm?.GetState();
            if (gridVmState == null && audioGridVmState == null)
            {
                return null;
            }
            TourVmState tourState = TourVisitor?.GetState();
            return new TabContentVmState
            {
                GridVmState = gridVmState,
                AudioGridVmState = audioGridVmState,
                TourVmState = tourState
            };
        }

        /// <summary>
        /// The state is active only when maximized and the overlay is hidden. For example,
        /// isMaximized null gives passive. Nothing is sent when the tab has no video grid.
        /// </summary>
        public override void HandleMaximized(bool? isMaximized)
        {
            if (GridVm is not null)
            {
                var vmdcState = (isMaximized ?? false) && !_isOverlayShown ? VmdcState.Active : VmdcState.Passive;
                _vmdcMonitoringService.NotifyVmdcState(vmdcState, MonitorInfoResponse);
            }   
        }

        /// <summary>
        /// A clear-monitor command disposes the whole tab when it shows a container layout (view or
        /// tour); otherwise both grids clear themselves. Unlisted commands go only to the video
        /// grid.
        /// </summary>
        public override void HandlePlcCommand(BaseCommand command)
        {
            switch (command)
            {
                case SelectLayoutCommand selectLayoutCommand:
                    HandleSelectLayout(selectLayoutCommand);
                    break;
                case StartStopCameraCommand cameraCommand:
                    HandleCameraStartStop(cameraCommand);
                    break;
                case ClearMonitorCommand _:
                    if (ContainerLayoutAdded)
                    {
                        Dispose();
                    }
                    else
                    {
                        GridVm?.HandlePlcCommand(command);
                        AudioGridVm.HandlePlcCommand(command);
                    }
                    break;
                default:
                    GridVm?.HandlePlcCommand(command);
                    break;
            }
        }

        public override void HandleVmdcMessages(VmdcMessage vmdcMessage)
        {
            HandleVmdcCommands(vmdcMessage);
        }

        /// <summary>
        /// Only export is awaited; stop and sync complete synchronously, and other actions are
        /// ignored.
        /// </summary>
        public override async Task InvokeGroupAction(string action)
        {
            if (action == GroupActions.Stop)
            {
                ExecuteStop();
                return;
            }
            if (action == GroupActions.Sync)
            {
                ExecuteSync();
                return;
            }
            if (action == GroupActions.Export)
            {
                await ExecuteExport();
            }
        }

        /// <summary>
        /// Restores a tab along one of three paths. A container-backed state waits for resources
        /// and rebuilds through NonFiller. A plain state rebuilds the grid from its cell states.
        /// Audio state is then loaded into the existing audio grid.
        /// </summary>
        public override void LoadState(TabContentVmState state)
        {
            GridVmState gridvmState = state?.GridVmState;
            AudioGridVmState audioGridVmState = state?.AudioGridVmState;
            if (gridvmState != null || state?.TourVmState != null)
            {
                if (gridvmState.HasContainer)
                {
                    // Take(1) means only the first non-empty resource batch triggers the rebuild.
                    // The subscription sits in _subscriptions, so it ends with the tab if no batch
                    // ever arrives.
                    _subscriptions.Add(_resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
                    {
                        // A saved tour id takes precedence over the first saved resource id when
                        // picking the container to reload.
                        Guid? containerId = state.TourVmState?.Id ?? gridvmState.ResourceStates.First().Id;
                        ResourceModel resourceModel = v.FirstOrDefault((vv) => vv.Id == containerId);
                        GridVm gridVm = new()
                        {
                            TemplateKey = gridvmState.TemplateKey,
                            Tag = Tag
                        };
                        ViewCommandParameter<GridVm, DraggableResource> parameter = new ViewCommandParameter<GridVm, DraggableResource>
                        {
                            Item1 = gridVm,
                            Item2 = new DraggableResource
                            {
                                MonitoringResource = resourceModel.GetResourceVm()
                            }
                        };
                        // Goes straight to NonFiller, bypassing SkipProcessing and Filler, so a
                        // blocked tab still reloads its saved container.
                        NonFiller(parameter);
                    }));
                    return;
                }
                // The grid gets the tab's fabric, run context, tag and blocking flag before its
                // cell states are loaded, and only then becomes the tab's grid.
                GridVm gridVm1 = new GridVm(_resourceService)
                {
                    TemplateKey = gridvmState.TemplateKey,
                    BlockResourceMove = BlockResourceMove,
                    DataFabric = _dataFabric,
                    RunContext = RunContext,
                    Tag = Tag
                };
                GridVm gridVm2 = gridVm1;
                gridVm2.LoadState(gridvmState);
                GridVm = gridVm2;
            }
            // Reached only on the non-container path, because the container branch returns before
            // this point.
            if (audioGridVmState != null)
            {
                AudioGridVm.LoadState(state?.AudioGridVmState);
            }
        }

        /// <summary>
        /// While a tour runs, only a passive state is reported; otherwise the full layout,
        /// including window state, is sent.
        /// </summary>
        public virtual void NotifyCurrentState()
        {
            if (TourVisitor != null)
            {
                NotifyVmdcState(VmdcState.Passive);
                return;
            }
            NotifyChangeVmdcLayout();
        }

        public void NotifyTourState()
        {
            NotifyTourLayout?.Invoke(true);
        }

        /// <summary>
        /// With no grid and no alarms flag, the state is reported as passive. A non-cascading call
        /// sends the full layout notification. A cascading call sends the lighter detach
        /// notification and then lets the grid cascade to its cells.
        /// </summary>
        public override void NotifyVmdcState(bool cascade = false)
        {
            if (GridVm == null && !IsAlarmsTab)
            {
                NotifyVmdcState(VmdcState.Passive);
                return;
            }
            if (!cascade)
            {
                NotifyChangeVmdcLayout();
                return;
            }
            NotifyChangeOnDetachVmdcLayout();
            GridVm?.NotifyVmdcState(true);
        }

        public override void NotifyVmdPassiveState()
        {
            _vmdcMonitoringService.NotifyVmdcState(VmdcState.Passive, MonitorInfoResponse);
        }

        public override void OnBeforeDetaching()
        {
            GridVm?.OnBeforeDetaching();
            AudioGridVm?.OnBeforeDetaching();
        }

        /// <summary>
        /// Called when the tab loads; a tab without a grid only reports passive.
        /// </summary>
        public override void OnLoad()
        {
            if (GridVm == null)
            {
                NotifyVmdcState(VmdcState.Passive);
                return;
            }
            NotifyCurrentState();
        }

        /// <summary>
        /// If a tour is running in sync mode, ExecuteSync toggles sync off before the new content
        /// arrives. Filler then handles containers holding views or tours; anything it does not
        /// fully handle is rebuilt by NonFiller.
        /// </summary>
        public void Visit(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
        {
            if (TourVisitor != null && IsSyncMode)
            {
                ExecuteSync();
            }
            if (!Filler(viewCommandParameter))
            {
                NonFiller(viewCommandParameter);
            }
        }

        /// <summary>
        /// Converts the alarm monitor's layout name to a template key and applies it as if chosen
        /// from the overlay, keeping the existing cells through Layout_OnSelection.
        /// </summary>
        internal void ChangeLayoutForAlarmMonitor(string layout)
        {
            Layout_OnSelection(null, new GridVm
            {
                TemplateKey = VmdcVmsRescuer.GetLayoutType(layout)
            });
        }

        internal override void ResetLayout()
        {
            GridVm?.ResetLayout();
        }

        /// <summary>
        /// Returns false whenever BlockResourceMove is set, whatever ContainerLayoutAdded holds,
        /// and true otherwise.
        /// </summary>
        protected virtual bool CanExecuteChangeLayout()
        {
            if (ContainerLayoutAdded && BlockResourceMove)
            {
                return false;
            }
            return !BlockResourceMove;
        }

        /// <summary>
        /// Disposes both grids and both visitors and clears the visitor properties. The grid
        /// properties keep their disposed instances.
        /// </summary>
        protected void DoCleanUp()
        {
            GridVm?.Dispose();
            AudioGridVm?.Dispose();
            DisposeTabContentVisitor();
            TourVisitor = null;
            _tabContentViewVisitor?.Dispose();
            TabContentViewVisitor = null;
        }

        /// <summary>
        /// With no grid, the dialog closes and a fresh grid is built through ExecuteAddItem,
        /// carrying metaInfo, so SkipProcessing and visitor teardown apply. For the single-cell
        /// key, a selected cell toggles its own min/max state instead of replacing the layout. Any
        /// other key replaces the layout and keeps the cells.
        /// </summary>
        protected void HandleSelectLayout(SelectLayoutCommand c, object metaInfo = null)
        {
            if (GridVm == null)
            {
                HideDialog();
                ViewCommandParameter<GridVm, DraggableResource> addedItem = new ViewCommandParameter<GridVm, DraggableResource>
                {
                    Item1 = new GridVm
                    {
                        TemplateKey = c.LayoutKey,
                        Tag = Tag
                    },
                    Item2 = new DraggableResource
                    {
                        MetaInfo = metaInfo
                    }
                };
                ExecuteAddItem(addedItem);
                return;
            }
            if (c.LayoutKey == LayoutTemplateKeys.Basic_Layout_1)
            {
                if (GridVm?.ResourceContainerVmCollection?.FirstOrDefault(v => v.IsSelected) is ResourceContainerVm resourceContainerVm)
                {
                    resourceContainerVm.SetMinMaxLayout();
                    return;
                }
                Layout_OnSelection(null, new GridVm
                {
                    TemplateKey = c.LayoutKey,
                    Tag = Tag
                });
                return;
            }
            GridVm gridVm = new GridVm
            {
                TemplateKey = c.LayoutKey,
                Tag = Tag
            };
            Layout_OnSelection(null, gridVm);
        }

        protected void HideDialog()
        {
            HideDialog(_dialogVm);
        }

        /// <summary>
        /// A null grid means the overlay was cancelled and only hides the dialog. Otherwise each
        /// current cell releases its resource and resets, and a new grid takes only the template
        /// key from the selection. Cancellation exceptions from the audit log are swallowed.
        /// </summary>
        protected virtual async void Layout_OnSelection(object sender, GridVm e)
        {
            try
            {
                if (e != null)
                {
                    GridVm?.ResourceContainerVmCollection?.ForEach((v) =>
                    {
                        v.ResourceVm?.HandleMove();
                        v.ResetLayout();
                    });
                    // The initializer reads the old grid's cell collection before the property is
                    // reassigned, so the new grid receives the previous cells through
                    // PreviousResourceContainerVmCollection.
                    GridVm = new GridVm(_resourceService)
                    {
                        TemplateKey = e.TemplateKey,
                        RunContext = RunContext,
                        PreviousResourceContainerVmCollection = GridVm?.ResourceContainerVmCollection,
                        BlockResourceMove = BlockResourceMove,
                        DataFabric = _dataFabric,
                        Tag = Tag
                    };
                    HideDialog();
                    // Logged only after the new grid is in place and the dialog is hidden.
                    await _auditLogger.Log("MonitoringLayout", "layout", "Click", "User has changed layout on monitoring");
                }
                else
                {
                    HideDialog();
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// The cascade flag is true only with no grid, no tour, a passive state and a hidden
        /// overlay. Without a grid, an enabled (alarm) monitor keeps its layout setting and any
        /// other monitor is reset to the single-cell view name before sending.
        /// </summary>
        protected void NotifyVmdcState(VmdcState vmdcState)
        {
            var cascade = GridVm == null && TourVisitor == null && vmdcState == VmdcState.Passive && !_isOverlayShown;
            if (GridVm == null && MonitorInfoResponse != null)
            {
                MonitorInfoResponse.LayoutSetting = MonitorInfoResponse.IsEnable ? MonitorInfoResponse.LayoutSetting : VmdcVmsRescuer.GetViewName(LayoutTemplateKeys.Basic_Layout_1);
            }
            _vmdcMonitoringService.NotifyVmdcState(vmdcState, MonitorInfoResponse, cascade);
        }

        protected override void OnMonitorInfoChanged()
        {
            // Keeps the fabric's copy current so UpdateMonitoringState and the grids read the same
            // monitor info.
            _dataFabric.MonitorInfoResponse = MonitorInfoResponse;
        }

        /// <summary>
        /// Pushes the new run context into whichever grids exist, since grids copy it only when
        /// they are created.
        /// </summary>
        protected override void OnRunContextChanged()
        {
            base.OnRunContextChanged();
            if (GridVm != null)
            {
                GridVm.RunContext = RunContext;
            }
            if (AudioGridVm != null)
            {
                AudioGridVm.RunContext = RunContext;
            }
        }

        /// <summary>
        /// Pushes the new tag into whichever grids exist, for the same reason.
        /// </summary>
        protected override void OnTagChanged()
        {
            if (GridVm != null)
            {
                GridVm.Tag = Tag;
            }
            if (AudioGridVm != null)
            {
                AudioGridVm.Tag = Tag;
            }
        }

        protected virtual void RaiseActivateEvent()
        {
            Activate?.Invoke(true);
        }

        /// <summary>
        /// Turns each resource into its own container-backed tab state holding just that resource
        /// id. For example, three views give three tab content states; an empty list gives null.
        /// </summary>
        private TabState ConstructTabStateFromDropRequest(List<ResourceVm> resourceVms)
        {
            if (!resourceVms.Any())
            {
                return null;
            }
            return new TabState
            {
                TabContentStates = resourceVms.Select(v => new TabContentVmState
                {
                    GridVmState = new GridVmState
                    {
                        HasContainer = true,
                        ResourceStates = new() { new ResourceState { Id = v.ResourceModel.Id } }
                    }
                }).ToList()
            };
        }

        /// <summary>
        /// Detaches the deletion handler before disposing, so a disposed visitor can no longer
        /// request this tab's disposal.
        /// </summary>
        private void DisposeTabContentVisitor()
        {
            if (TourVisitor != null)
            {
                TourVisitor.DeletionRequested -= TabContentVisitor_DeletionRequested;
                TourVisitor.Dispose();
            }
        }

        /// <summary>
        /// Builds the dropped resource, then stops if SkipProcessing rejects it. Otherwise it tears
        /// down both visitors and re-enables VMDC notifications, which a tour suppresses, before
        /// Visit places the content.
        /// </summary>
        private void ExecuteAddItem(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
        {
            viewCommandParameter?.Item2?.ConstructDroppedResource();
            if (SkipProcessing(viewCommandParameter))
            {
                return;
            }
            DisposeTabContentVisitor();
            TourVisitor = null;
            _dataFabric.SuppressVmdcNotifications = false;
            _tabContentViewVisitor?.Dispose();
            TabContentViewVisitor = null;
            Visit(viewCommandParameter);
        }

        /// <summary>
        /// Runs only when the tab is active and at least one grid exists. It gathers exportable
        /// resources from both grids, reports passive while the export dialog is open, and audits
        /// after the dialog completes. Cancellation is swallowed.
        /// </summary>
        private async Task ExecuteExport()
        {
            try
            {
                if (IsActive && (GridVm != null || AudioGridVm != null))
                {
                    var exportResources = new List<ExportResourceVm>();
                    if (GridVm?.GetExportableResource()?.Any() == true)
                    {
                        exportResources.AddRange(GridVm.GetExportableResource());
                    }
                    if (AudioGridVm?.GetExportableResource()?.Any() == true)
                    {
                        exportResources.AddRange(AudioGridVm.GetExportableResource());
                    }
                    // The export service is resolved on first use and reused afterwards.
                    _exportService ??= ContainerLocator.Container.Resolve<IExportService>();
                    _exportService.AddResources(exportResources.ToArray());
                    _vmdcMonitoringService.NotifyVmdcState(VmdcState.Passive, MonitorInfoResponse);
                    await _exportService.ShowExportDialog();
                    await _auditLogger.Log("MonitoringExportedMedia", "ExportedMedia", "Export", "Click to open export");
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// A container-backed tab disposes itself and marks itself disposable; any other tab only
        /// closes its players.
        /// </summary>
        private void ExecuteStop()
        {
            if (ContainerLayoutAdded)
            {
                Dispose();
                CanBeDisposed = true;
            }
            else
            {
                GridVm?.CloseAllPlayers();
                AudioGridVm?.CloseAllPlayers();
            }
            // Clears the shared sync state but leaves IsSyncMode as it is.
            if (IsSyncMode)
            {
                _dataFabric.NotifyState(null);
            }
            // The lifted comparison is false when monitor info is missing, so stop is broadcast
            // only for a known grid id of zero or more. The fabric action is routed back to
            // UpdateMonitoringState through HandleFabricCommands.
            if (MonitorInfoResponse?.GridId > -1)
            {
                var vmdcStopLayoutMessage = new VmdcMessage
                {
                    CommandType = CommandType.Notification,
                    VmdcCommand = VmdcCommands.StopAll,
                    VmdcPayload = new VmdcStopAllPayload { GridId = MonitorInfoResponse.GridId, ViewId = MonitorInfoResponse.DetachedViewId }
                };
                _vmdcMonitoringService.Notify(vmdcStopLayoutMessage);
                _dataFabric.Notify(new FabricContent { FabricAction = FabricAction.UpdateMonitoringState });
            }
        }

        /// <summary>
        /// Toggles sync mode and mirrors it on the fabric. Turning it on creates a player sync
        /// group under the fabric's group id, tells all players to play, and marks the first player
        /// as the sync source. Turning it off deletes the group, pauses the players and clears the
        /// shared state.
        /// </summary>
        private void ExecuteSync()
        {
            IsSyncMode = !IsSyncMode;
            _dataFabric.IsSyncModeOn = IsSyncMode;
            if (IsSyncMode)
            {
                _playerService.CreateSyncGroup(_dataFabric.GroupId);
                _dataFabric.Notify(new FabricContent { PlayerAction = PlayerAction.Play });
                // The audio grid is asked only when there is no video grid or it has no player.
                ResourceContainerVm resourceContainerVm = GridVm?.GetFirstPlayer() ?? AudioGridVm.GetFirstPlayer();
                if (resourceContainerVm == null)
                {
                    return;
                }
                resourceContainerVm.ResourceVm?.NotifySyncState(false, true, true);
                return;
            }
            _playerService.DeleteSyncGroup(_dataFabric.GroupId);
            _dataFabric.Notify(new FabricContent { PlayerAction = PlayerAction.Pause });
            _dataFabric.NotifyState(null);
        }

        /// <summary>
        /// Returns true when the drop has been fully handled and NonFiller must not run. Only
        /// container drops are handled here; any other resource returns false.
        /// </summary>
        private bool Filler(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
        {
            if (viewCommandParameter?.Item2?.MonitoringResource is MonitoringResourceContainerVm resourceContainerVm)
            {
                List<ResourceVm> resourceVms = resourceContainerVm.Resources.Where(v => v is ViewResourceVm || v is TourResourceVm).ToList();
                if (resourceVms.Any())
                {
                    // With no grid and a container holding only views and tours, the first one
                    // loads into this tab and the rest are requested as separate tabs. For
                    // example, [view1, view2] loads view1 here and requests a tab for view2.
                    // Returning false lets NonFiller load view1.
                    if (GridVm == null && resourceContainerVm.Resources.Count == resourceVms.Count)
                    {
                        ContainerLayoutAdded = true;
                        ResourceVm firstResourceVm = resourceVms.FirstOrDefault();
                        viewCommandParameter.Item2.MonitoringResource = ResourceHelper.GetResourceVm(firstResourceVm.ResourceModel, null, false);
                        List<ResourceVm> remainingResourceVms = resourceVms.Where((k) => k != firstResourceVm).ToList();
                        if (remainingResourceVms.Any())
                        {
                            var tabState = ConstructTabStateFromDropRequest(remainingResourceVms);
                            MonitoringRunContext.RequestLoadState(tabState);
                        }
                        return false;
                    }
                    // In a mixed container, or when a grid exists, every view and tour is sent off
                    // as its own tab. Only the remaining plain resources stay, and if there are
                    // none the drop is done.
                    var remainingState = ConstructTabStateFromDropRequest(resourceVms);
                    MonitoringRunContext.RequestLoadState(remainingState);
                    List<ResourceVm> filteredResources = resourceContainerVm.Resources.Where(v => !(v is ViewResourceVm) && !(v is TourResourceVm)).ToList();
                    if (!filteredResources.Any())
                    {
                        return true;
                    }
                    resourceContainerVm = new MonitoringResourceContainerVm(filteredResources);
                }
                // If the remaining items could not be placed (for example, when there is no grid),
                // the parameter carries the filtered container, so NonFiller receives it without
                // the views and tours.
                var resourceHandled = HandleResourceContainerVm(resourceContainerVm, viewCommandParameter.Item2.MetaInfo);
                if (!resourceHandled)
                {
                    viewCommandParameter.Item2.MonitoringResource = resourceContainerVm;
                }
                return resourceHandled;
            }
            return false;
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes first, then moves at most four audio items from the
        /// stashed container, in order, into the audio grid. For example, six audio items give the
        /// first four. The stash is cleared afterwards.
        /// </summary>
        private void GridVm_MrvmLoaded(int layoutCount)
        {
            GridVm.MrvmLoaded -= GridVm_MrvmLoaded;
            if (_mrvm != null)
            {
                List<ResourceVm> resourceVms = new();
                for (var index = 0; resourceVms.Count < 4 && index < _mrvm.Resources.Count; index++)
                {
                    if (_mrvm.Resources[index] is AudioResourceVm audioResourceVm)
                    {
                        resourceVms.Add(audioResourceVm);
                    }
                }
                if (resourceVms.Any())
                {
                    MonitoringResourceContainerVm mrvm = new MonitoringResourceContainerVm(resourceVms);
                    AudioGridVm.ProcessResourceVm(mrvm);
                }
                _mrvm = null;
            }
        }

        /// <summary>
        /// Tears down any tour and re-enables VMDC notifications, and ignores unknown resource ids.
        /// Views and alarms rebuild the tab through NonFiller, bypassing SkipProcessing. Device and
        /// wheel-drive resources go to the audio grid, and everything else to the video grid.
        /// </summary>
        private void HandleCameraStartStop(StartStopCameraCommand c)
        {
            DisposeTabContentVisitor();
            TourVisitor = null;
            _dataFabric.SuppressVmdcNotifications = false;
            ResourceModel resourceModel = _resourceService.ResourceStreamModels.FirstOrDefault(vv => vv.Id == c.ResourceId);
            if (resourceModel == null)
            {
                return;
            }
            if (resourceModel.ResourceType is ResourceType.View or ResourceType.Alarms)
            {
                ViewCommandParameter<GridVm, DraggableResource> cp = new ViewCommandParameter<GridVm, DraggableResource>
                {
                    Item2 = new DraggableResource
                    {
                        MonitoringResource = resourceModel.GetResourceVm(null, false)
                    }
                };
                NonFiller(cp);
                return;
            }
            if (resourceModel.ResourceType is ResourceType.Device or ResourceType.WheelDrive)
            {
                AudioGridVm?.HandlePlcCommand(c);
                return;
            }
            GridVm?.HandlePlcCommand(c);
        }

        private void HandleExportAction(FabricContent fabricContent)
        {
            // The content must parse as a boolean, or bool.Parse throws; true reports passive and
            // false reports active.
            var state = bool.Parse(fabricContent.Content.ToString());
            NotifyVmdcState(state ? VmdcState.Passive : VmdcState.Active);
        }

        /// <summary>
        /// Fabric actions other than these two are ignored here.
        /// </summary>
        private void HandleFabricCommands(FabricContent fabricContent)
        {
            switch (fabricContent.FabricAction)
            {
                case FabricAction.UpdateMonitoringState:
                    UpdateMonitoringState();
                    break;
                case FabricAction.ExportAction:
                    HandleExportAction(fabricContent);
                    break;
            }
        }

        /// <summary>
        /// Selects the resource models of the folder's type whose ids are listed in the payload,
        /// and drops them as one container onto the given cell through ExecuteAddItem. With no
        /// matches, nothing happens.
        /// </summary>
        private void HandleFolderDrop(VmdcMessage vmdcMessage)
        {
            var payload = vmdcMessage.VmdcPayload as VmdcFolderDroppedPayload;
            ResourceType? resourceType = payload.FolderType;
            List<ResourceVm> resourceVms = _resourceService.ResourceStreamModels.Where(v => v.ResourceType == resourceType && payload.ResourceIds.Any(r => v.Id == r)).Select(k => k.GetResourceVm(null, false)).ToList();
            if (resourceVms.Any())
            {
                MonitoringResourceContainerVm resourceContainerVm = new MonitoringResourceContainerVm(resourceVms);
                ViewCommandParameter<GridVm, DraggableResource> commandParameter = new ViewCommandParameter<GridVm, DraggableResource>
                {
                    Item2 = new DraggableResource
                    {
                        MonitoringResource = resourceContainerVm,
                        MetaInfo = new ResourceContainerVm
                        {
                            LayoutCellNum = payload.CellId
                        }
                    }
                };
                ExecuteAddItem(commandParameter);
            }
        }

        /// <summary>
        /// Returns false when there is no grid or the container has no resource list, so the caller
        /// falls back to rebuilding. An empty list counts as handled.
        /// </summary>
        private bool HandleResourceContainerVm(MonitoringResourceContainerVm mrvm, object meta)
        {
            if (GridVm != null && mrvm.Resources != null)
            {
                if (!mrvm.Resources.Any())
                {
                    return true;
                }
                List<ResourceVm> resource = new List<ResourceVm>();
                List<ResourceVm> audioResource = new List<ResourceVm>();
                foreach (ResourceVm resourceVm in mrvm.Resources)
                {
                    if (resourceVm is AudioResourceVm audioResourceVm)
                    {
                        audioResource.Add(audioResourceVm);
                        continue;
                    }
                    resource.Add(resourceVm);
                }
                // If the grid already has cells, audio goes to the audio grid at once. If the grid
                // is empty, audio-only drops go straight to the audio grid, while mixed drops are
                // stashed until the video grid signals it has loaded.
                if (audioResource.Any())
                {
                    if (GridVm.ResourceContainerVmCollection.Count != 0)
                    {
                        MonitoringResourceContainerVm containerAudioNAudio = new MonitoringResourceContainerVm(audioResource);
                        AudioGridVm.ProcessResourceVm(containerAudioNAudio);
                        audioResource.Clear();
                        if (!resource.Any())
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (!resource.Any())
                        {
                            MonitoringResourceContainerVm containerAudio = new MonitoringResourceContainerVm(audioResource);
                            AudioGridVm.ProcessResourceVm(containerAudio);
                            audioResource.Clear();
                            return true;
                        }
                        _mrvm = mrvm;
                    }
                }
                // The non-audio items are placed in the video grid, and the MrvmLoaded handler is
                // attached only when audio is still pending. For example, [camera, mic] on an
                // empty grid places the camera now and the mic after MrvmLoaded.
                if (resource.Any())
                {
                    MonitoringResourceContainerVm container = new MonitoringResourceContainerVm(resource);
                    GridVm.ProcessResource(container, meta);
                    if (audioResource.Any())
                    {
                        GridVm.MrvmLoaded += GridVm_MrvmLoaded;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ignores resources it cannot find. Views and alarms load their layout through
        /// LoadLayoutForVmdcResource, and alarms first reset the remote layout to the resource's
        /// layout id. Other resources may first force a layout-only rebuild, then the message goes
        /// to the current grid.
        /// </summary>
        private void HandleResourceDrop(VmdcMessage vmdcMessage)
        {
            var payload = vmdcMessage.VmdcPayload as VmdcResourcePayload;
            var resourceType = payload.ResourceType;
            ResourceModel resourceModel = _resourceService.ResourceStreamModels.FirstOrDefault(v => v.Id == payload.ResourceId);
            if (resourceModel != null)
            {
                if (resourceType is ResourceType.View or ResourceType.Alarms)
                {
                    if (resourceType == ResourceType.Alarms)
                    {
                        NotifyResetVmdcLayout(resourceModel.LayoutId.ToString());
                    }
                    LoadLayoutForVmdcResource(payload);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(payload.LayoutId))
                {
                    // With Item2 null, NonFiller takes its no-resource branch, saving run state
                    // and sending the layout, before the grid handles the drop itself.
                    ViewCommandParameter<GridVm, DraggableResource> commandParameter = new ViewCommandParameter<GridVm, DraggableResource>
                    {
                        Item1 = new GridVm
                        {
                            TemplateKey = payload.LayoutId,
                            Tag = Tag
                        },
                        Item2 = null
                    };
                    ExecuteAddItem(commandParameter);
                }
                GridVm?.HandleVmdcCommands(vmdcMessage);
            }
        }

        /// <summary>
        /// Replies only when a grid exists and the tab takes part in VMDC, echoing the requester's
        /// view id and request id with the current template and cell count.
        /// </summary>
        private void HandleStatusRequest(VmdcMessage vmdcMessage)
        {
            if (GridVm is not null && IsVmdcParticipant)
            {
                var context = vmdcMessage.VmdcPayload as VmdcStatusRequestPayload;
                var response = new VmdcMessage
                {
                    CommandType = CommandType.Response,
                    VmdcCommand = VmdcCommands.BasicLayoutStatus,
                    VmdcPayload = new VmdcChangeLayoutPayload
                    {
                        GridId = MonitorInfoResponse.GridId,
                        LayoutId = GridVm.TemplateKey,
                        ViewId = context.RequesterViewId,
                        Id = context.Id,
                        CellCount = GridVm.ResourceContainerVmCollection.Count()
                    }
                };
                _vmdcMonitoringService.Notify(response);
            }
        }

        private void HandleVmdcCommands(VmdcMessage vmdcMessage)
        {
            switch (vmdcMessage.VmdcCommand)
            {
                case VmdcCommands.BasicLayoutStatus:
                    // A peer's layout status is applied as an overlay selection, so existing cells
                    // carry over into the new template.
                    var payload = vmdcMessage.VmdcPayload as VmdcChangeLayoutPayload;
                    GridVm gridVm = new GridVm
                    {
                        TemplateKey = payload.LayoutId,
                        Tag = Tag
                    };
                    Layout_OnSelection(null, gridVm);
                    break;
                case VmdcCommands.ResourceDropped:
                    HandleResourceDrop(vmdcMessage);
                    break;
                case VmdcCommands.FolderDropped:
                    HandleFolderDrop(vmdcMessage);
                    break;
                case VmdcCommands.StopAll:
                    ExecuteStop();
                    break;
                case VmdcCommands.RequestBasicLayoutStatus:
                    HandleStatusRequest(vmdcMessage);
                    break;
                default:
                    GridVm?.HandleVmdcCommands(vmdcMessage);
                    break;
            }
        }

        /// <summary>
        /// Loads the resource by id and drops it with the payload's layout key through
        /// ExecuteAddItem, so visitor teardown and SkipProcessing apply.
        /// </summary>
        private void LoadLayoutForVmdcResource(VmdcResourcePayload payload)
        {
            ResourceModel resourceModel = _resourceService.ResourceStreamModels.FirstOrDefault((v) => v.Id == payload.ResourceId);
            ResourceVm resourceVm = resourceModel?.GetResourceVm();
            if (resourceVm != null)
            {
                DraggableResource draggableResource = new DraggableResource
                {
                    MonitoringResource = resourceVm
                };
                ViewCommandParameter<GridVm, DraggableResource> commandParameter = new ViewCommandParameter<GridVm, DraggableResource>
                {
                    Item1 = new GridVm
                    {
                        TemplateKey = payload.LayoutId,
                        Tag = Tag
                    },
                    Item2 = draggableResource
                };
                ExecuteAddItem(commandParameter);
            }
        }

        /// <summary>
        /// Replaces the video grid and then places the payload by type. PreDispose stays true only
        /// while the old grid is disposed and the new one is built. Audio players are closed, but
        /// the audio grid itself is kept.
        /// </summary>
        private void NonFiller(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
        {
            try
            {
                IconKey = null;
                ContainerLayoutAdded = false;
                PreDispose = true;
                GridVm?.Dispose();
                AudioGridVm?.CloseAllPlayers();
                GridVm = new GridVm(_resourceService)
                {
                    TemplateKey = viewCommandParameter.Item1?.TemplateKey ?? GridVm?.TemplateKey,
                    BlockResourceMove = BlockResourceMove,
                    IsHidden = IsHidden,
                    InitialState = viewCommandParameter.Item1?.InitialState,
                    DataFabric = _dataFabric,
                    RunContext = RunContext,
                    Tag = Tag
                };
                PreDispose = false;
                if (viewCommandParameter.Item2 != null)
                {
                    // The general ResourceVm case comes last, so the specific resource types
                    // listed above it are matched first.
                    switch (viewCommandParameter.Item2.MonitoringResource)
                    {
                        case ViewResourceVm viewVm:
                            {
                                // When the view's layout id is Guid.Empty, the new grid is
                                // disposed and cleared, leaving the tab without a grid.
                                if (viewVm.ResourceModel?.LayoutId is Guid guidValue && guidValue == Guid.Empty)
                                {
                                    GridVm?.Dispose();
                                    GridVm = null;
                                    return;
                                }
                                // Layout notification, icon and view visitor apply only outside a
                                // tour, because a tour visitor drives these itself.
                                if (TourVisitor == null)
                                {
                                    NotifyViewLayout(viewVm.ResourceModel?.LayoutId.ToString());
                                    IconKey = viewVm.IconKey;
                                    TabContentViewVisitor ??= new TabContentViewVisitorVm(this);
                                    TabContentViewVisitor.Accept(viewVm);
                                }
                                ContainerLayoutAdded = true;
                                GridVm.TemplateKey = viewVm.ResourceModel?.LayoutId.ToString() ?? GridVm.TemplateKey;
                                Header = viewVm.DisplayName ?? viewVm.ResourceModel?.Name ?? ResourceKeys.View;
                                // The grid blocks moves unless overwriting views is allowed; the
                                // tab also blocks them on alarm monitors. The container id set on
                                // both grids is what ProcessRemovedResources checks.
                                GridVm.BlockResourceMove = !_authZService.AllowViewOverwrite;
                                BlockResourceMove = !_authZService.AllowViewOverwrite || IsAlarmMonitor;
                                GridVm.ProcessResource(viewVm);
                                GridVm.ContainerId = viewVm.ResourceModel?.Id;
                                AudioGridVm.ContainerId = viewVm.ResourceModel?.Id;
                                AudioGridVm.ProcessResource(viewVm);
                                NotifyTourLayout?.Invoke(TourVisitor != null);
                                break;
                            }
                        case TourResourceVm tourVm:
                            // Suppresses fabric VMDC notifications for the tour's duration;
                            // ExecuteAddItem and HandleCameraStartStop switch this off again.
                            // Passive is reported before the tour visitor takes over the tab.
                            _dataFabric.SuppressVmdcNotifications = true;
                            NotifyVmdcState(VmdcState.Passive);
                            ContainerLayoutAdded = true;
                            tourVm.BlockResourceMove = !_authZService.AllowViewOverwrite;
                            TourVisitor = new TabContentTourVisitorVm(_resourceService);
                            TourVisitor.Accept(this, tourVm);
                            GridVm.ContainerId = tourVm.ResourceModel?.Id;
                            AudioGridVm.ContainerId = tourVm.ResourceModel?.Id;
                            NotifyTourLayout?.Invoke(TourVisitor != null);
                            break;
                        case AudioResourceVm audioResourceVm:
                            AudioGridVm.AddResource(viewCommandParameter.Item2);
                            break;
                        case MonitoringResourceContainerVm mrvm:
                            HandleResourceContainerVm(mrvm, viewCommandParameter.Item2.MetaInfo);
                            break;
                        // A single plain resource goes into the new grid, and the layout is sent
                        // with its window state and a refresh request.
                        case ResourceVm resourceVm:
                            GridVm?.ProcessResource(resourceVm);
                            NotifyChangeVmdcLayout(false, true);
                            break;
                    }
                }
                else
                {
                    // With no payload, only the layout changed, so run state is saved and the new
                    // layout is broadcast.
                    RunContext?.StateService.SaveState();
                    NotifyChangeVmdcLayout();
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed, so callers continue normally.
                _logger.Error("Error occurred in NonFiller...", ex);
            }
        }

        /// <summary>
        /// Sends the same layout status as NotifyChangeVmdcLayout but without the cell payload
        /// list, refresh flag or window state. A running tour only reports passive.
        /// </summary>
        private void NotifyChangeOnDetachVmdcLayout()
        {
            if (TourVisitor != null)
            {
                NotifyVmdcState(VmdcState.Passive);
                return;
            }
            if (GridVm != null && MonitorInfoResponse != null)
            {
                var vmdcMonitoringMessage = new VmdcMessage
                {
                    CommandType = CommandType.Notification,
                    VmdcCommand = VmdcCommands.BasicLayoutStatus,
                    VmdcPayload = new VmdcChangeLayoutPayload
                    {
                        GridId = MonitorInfoResponse?.GridId ?? -1,
                        LayoutId = GridVm.TemplateKey,
                        ViewId = MonitorInfoResponse?.DetachedViewId,
                        Id = MonitorInfoResponse?.Id,
                        CellCount = GridVm.ResourceContainerVmCollection.Count()
                    }
                };
                _vmdcMonitoringService.Notify(vmdcMonitoringMessage);
            }
        }

        /// <summary>
        /// A running tour only reports passive. Otherwise the layout status, including each cell's
        /// payload, is sent, and the shared monitor info is updated with the view name, reset
        /// extra-data flags and current window state unless excludeState is set. Nothing is sent
        /// without a grid or monitor info.
        /// </summary>
        private void NotifyChangeVmdcLayout(bool excludeState = false, bool refreshView = false)
        {
            if (TourVisitor != null)
            {
                NotifyVmdcState(VmdcState.Passive);
                return;
            }
            if (GridVm != null && MonitorInfoResponse != null)
            {
                var vmdcChangeLayoutPayload = new VmdcChangeLayoutPayload
                {
                    GridId = MonitorInfoResponse?.GridId ?? -1,
                    LayoutId = GridVm.TemplateKey,
                    ViewId = MonitorInfoResponse?.DetachedViewId,
                    Id = MonitorInfoResponse?.Id,
                    CellCount = GridVm.ResourceContainerVmCollection.Count(),
                    RefreshView = refreshView,
                    VmdcResourcePayloadList = GridVm.GetVmdcResourcePayloadList()
                };

                var vmdcChangeLayoutMessage = new VmdcMessage
                {
                    VmdcCommand = VmdcCommands.BasicLayoutStatus,
                    CommandType = CommandType.Notification,
                    VmdcPayload = vmdcChangeLayoutPayload
                };

                // The local points to the same object, so these updates change the tab's own
                // monitor info as well as what is sent.
                MonitorInfoResponse monitorInfoResponse = MonitorInfoResponse;
                monitorInfoResponse.LayoutSetting = VmdcVmsRescuer.GetViewName(GridVm.TemplateKey);

                if (monitorInfoResponse.VmdcExtraData != null)
                {
                    monitorInfoResponse.VmdcExtraData.IsVmdc = false;
                    monitorInfoResponse.VmdcExtraData.Isdeleted = false;
                    monitorInfoResponse.VmdcExtraData.IsDisabled = "false";
                    monitorInfoResponse.VmdcExtraData.SubscriberId = MonitorInfoResponse?.Id;

                    var windowState = monitorInfoResponse.VmdcExtraData.GetWindowState();
                    windowState.TabContentVmState = excludeState ? null : GetState();

                    monitorInfoResponse.VmdcExtraData.WindowState = windowState;
                }
                _vmdcMonitoringService.Notify(vmdcChangeLayoutMessage, monitorInfoResponse);
            }
        }

        /// <summary>
        /// Announces a layout by template key alone, with no cell count, no window state and always
        /// a refresh request. It also rewrites the monitor info's layout setting and extra-data
        /// flags.
        /// </summary>
        private void NotifyResetVmdcLayout(string templateKey)
        {
            if (MonitorInfoResponse != null)
            {
                var vmdcChangeLayoutPayload = new VmdcChangeLayoutPayload
                {
                    GridId = MonitorInfoResponse.GridId,
                    LayoutId = templateKey,
                    ViewId = MonitorInfoResponse.DetachedViewId,
                    Id = MonitorInfoResponse.Id,
                    RefreshView = true
                };

                var vmdcChangeLayoutMessage = new VmdcMessage
                {
                    VmdcCommand = VmdcCommands.BasicLayoutStatus,
                    CommandType = CommandType.Notification,
                    VmdcPayload = vmdcChangeLayoutPayload
                };

                MonitorInfoResponse monitorInfoResponse = MonitorInfoResponse;
                monitorInfoResponse.LayoutSetting = VmdcVmsRescuer.GetViewName(templateKey);

                if (monitorInfoResponse.VmdcExtraData != null)
                {
                    monitorInfoResponse.VmdcExtraData.IsVmdc = false;
                    monitorInfoResponse.VmdcExtraData.Isdeleted = false;
                    monitorInfoResponse.VmdcExtraData.IsDisabled = "false";
                    monitorInfoResponse.VmdcExtraData.SubscriberId = MonitorInfoResponse.Id;
                }
                _vmdcMonitoringService.Notify(vmdcChangeLayoutMessage, monitorInfoResponse);
            }
        }

        /// <summary>
        /// Outside a tour, announces a resource drop whose type is always Alarms, carrying the
        /// resource's permissions and the grid's template and cell count.
        /// </summary>
        private void NotifyViewDropped(ResourceVm resourceVm)
        {
            if (TourVisitor == null)
            {
                var resourceType = ResourceType.Alarms;
                var vmdcViewPayload = new VmdcViewPayload
                {
                    MonitorId = MonitorId,
                    GridId = MonitorInfoResponse.GridId,
                    Id = MonitorInfoResponse.Id,
                    ViewId = MonitorInfoResponse.DetachedViewId,
                    ResourceType = resourceType,
                    VmdcPermissions = resourceVm.VmdcPermissions,
                    LayoutId = GridVm.TemplateKey,
                    CellCount = GridVm.ResourceContainerVmCollection.Count()
                };

                var vmdcMessage = new VmdcMessage
                {
                    VmdcCommand = VmdcCommands.ResourceDropped,
                    CommandType = CommandType.Notification,
                    VmdcPayload = vmdcViewPayload,
                };
                _vmdcMonitoringService.Notify(vmdcMessage);
            }
        }

        private void NotifyViewLayout(string layoutId)
        {
            // Only VMDC participants announce, and only for a non-blank layout id.
            if (IsVmdcParticipant && !string.IsNullOrWhiteSpace(layoutId))
            {
                NotifyResetVmdcLayout(layoutId);
            }
        }

        private void ProcessRemovedResources(List<ResourceModel> v)
        {
            // A container-backed tab asks to be disposed when an emitted batch doesn't hold a
            // resource with its container id.
            if (GridVm?.ContainerId is not null && 
                !v.Any((r) => GridVm.ContainerId == r.Id))
            {
                RaiseRequestDisposal();
            }
        }

        /// <summary>
        /// Returns true to reject a drop. A blocked tab accepts only drops marked "Skip"
        /// (case-insensitive), views and tours; for example, a camera drop is rejected unless its
        /// meta info reads "Skip". An unblocked tab rejects config resources, and a resource
        /// dropped without a target grid is rejected when its SkipRendering flag is set.
        /// </summary>
        private bool SkipProcessing(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
        {
            if (BlockResourceMove)
            {
                if ("Skip".EqualsIgnoreCase(viewCommandParameter?.Item2?.MetaInfo?.ToString() ?? string.Empty))
                {
                    return false;
                }
                if (viewCommandParameter.Item2?.MonitoringResource is ViewResourceVm or TourResourceVm)
                {
                    return false;
                }
                return true;
            }
            if (viewCommandParameter.Item2?.MonitoringResource is IConfigResource)
            {
                return true;
            }
            if (viewCommandParameter.Item1 == null && viewCommandParameter.Item2 != null)
            {
                return (viewCommandParameter.Item2.MonitoringResource as ResourceVm)?.SkipRendering ?? false;
            }
            return false;
        }

        private void TabContentLayoutVm_IsActiveChanged(object sender, EventArgs e)
        {
            // Passes the tab's active flag to the command and re-queries whether it can execute.
            ChangeLayout.IsActive = IsActive;
            ChangeLayout?.RaiseCanExecuteChanged();
        }

        private void TabContentVisitor_DeletionRequested(TourResourceVm obj)
        {
            RaiseRequestDisposal();
        }

        /// <summary>
        /// Only an active tab with monitor info in the fabric reports. It creates extra data when
        /// missing, using the monitor id as subscriber id, stores the current tab state as the
        /// window state, and sends it with no message.
        /// </summary>
        private void UpdateMonitoringState()
        {
            if (IsActive)
            {
                var monitorInfoResponse = _dataFabric?.MonitorInfoResponse;
                if (monitorInfoResponse != null)
                {
                    TabContentVmState currentState = GetState();
                    if (monitorInfoResponse.VmdcExtraData == null)
                    {
                        monitorInfoResponse.VmdcExtraData = new() { SubscriberId = monitorInfoResponse.Id };
                    }
                    var windowState = monitorInfoResponse.VmdcExtraData.GetWindowState();
                    windowState.TabContentVmState = currentState;
                    monitorInfoResponse.VmdcExtraData.WindowState = windowState;
                    _vmdcMonitoringService.Notify(null, monitorInfoResponse);
                }
            }
        }
    }
}
