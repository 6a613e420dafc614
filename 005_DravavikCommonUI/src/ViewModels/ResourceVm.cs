using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Model;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Base of every resource tile (camera, audio, map, web page, door ...): the resource model it
/// shows, its place in a layout, the sync group (DataFabric) it shares with the other tiles of a
/// layout, and the video-wall (VMDC) state.
/// </summary>
public class ResourceVm : LocaleVm, IMonitoringResource, ISelectableResource, ISupportLazyLoading
{
    #region Fields

    protected ISystemLogger _logger;
    public IAuditLogger _auditLogger;
    protected AVSyncModel _currentStateModel;
    protected IDisposable _stateDisposable;
    private IDisposable _commandDisposable;
    protected bool _addedToGroup;
    protected bool _syncRequested;

    /// <summary>
    /// Completed by a tile once its content has run for the first time.
    /// </summary>
    protected readonly TaskCompletionSource<bool> _firstRunTask = new TaskCompletionSource<bool>();

    #endregion

    public ResourceVm()
    {
        // The monitoring module registers this logger; elsewhere (the Mini) there is none.
        _auditLogger = Resolve<IAuditLogger>(LoggerCategory.MonitoringLogger);
    }

    public ResourceVm(ResourceModel resourceModel) : this()
    {
        ResourceModel = resourceModel;
    }

    #region Properties

    private ResourceModel _resourceModel;
    public ResourceModel ResourceModel
    {
        get => _resourceModel;
        set
        {
            if (_resourceModel != null)
            {
                _resourceModel.OnObjectUpdate -= ResourceModel_OnObjectUpdate;
                _resourceModel.OnObjectDeleted -= ResourceModel_Deleted;
                _resourceModel.OnStatusChange -= _resourceModel_OnStatusChange;
            }

            SetProperty(ref _resourceModel, value);
            if (_resourceModel != null)
            {
                _resourceModel.OnObjectUpdate += ResourceModel_OnObjectUpdate;
                _resourceModel.OnObjectDeleted += ResourceModel_Deleted;
                _resourceModel.OnStatusChange += _resourceModel_OnStatusChange;
            }
            RaisePropertyChanged(nameof(Name));
        }
    }

    public string Id => ResourceModel?.Id.ToString();

    public string Name => ResourceModel?.Name;

    public string DisplayName { get; set; }

    /// <summary>
    /// The localized name of the resource's type, which the resource lists filter on.
    /// </summary>
    public string DisplayCategory => ResourceModel == null ? string.Empty : ResourceHelper.GetDisplayCategory(ResourceModel);

    public string IconKey { get; set; }

    public Guid UniqueID { get; } = Guid.NewGuid();

    public string SessionId { get; protected set; }

    private DataFabric _dataFabric;
    /// <summary>
    /// The sync group of the layout this tile sits in. Commands and state of the other members
    /// reach ProcessSyncCommand and ProcessDataFabric; a tile's own messages are ignored.
    /// </summary>
    public DataFabric DataFabric
    {
        get => _dataFabric;
        set
        {
            _commandDisposable?.Dispose();
            _stateDisposable?.Dispose();
            _commandDisposable = null;
            _stateDisposable = null;
            _dataFabric = value;
            if (_dataFabric != null)
            {
                _commandDisposable = _dataFabric.CommandChannel.Subscribe(OnFabricCommand);
                _stateDisposable = _dataFabric.StateChannel.Subscribe(OnFabricState);
            }
            RaisePropertyChanged();
        }
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsMarked { get; set; }

    private bool _isReady;
    public bool IsReady
    {
        get => _isReady;
        set => SetProperty(ref _isReady, value);
    }

    public ICommand RemoveCommand { get; set; }

    private bool _syncModeOn;
    public bool SyncModeOn
    {
        get => _syncModeOn;
        set => SetProperty(ref _syncModeOn, value);
    }

    private bool _allowUserInteraction = true;
    public bool AllowUserInteraction
    {
        get => _allowUserInteraction;
        set => SetProperty(ref _allowUserInteraction, value);
    }

    private bool _allowConfiguration;
    public bool AllowConfiguration
    {
        get => _allowConfiguration;
        set => SetProperty(ref _allowConfiguration, value);
    }

    public int LayoutCellNum { get; set; }

    /// <summary>
    /// Set by the layouts for a tile placed in one of their cells.
    /// </summary>
    public bool RunningInContainer { get; set; }

    private bool _isActivated;
    /// <summary>
    /// True once Activate has started the tile's content.
    /// </summary>
    public bool IsActivated
    {
        get => _isActivated;
        set => SetProperty(ref _isActivated, value);
    }

    private bool _isVmdcResource;
    public bool IsVmdcResource
    {
        get => _isVmdcResource;
        set => SetProperty(ref _isVmdcResource, value);
    }

    public VmdcPermissions VmdcPermissions { get; set; }

    /// <summary>
    /// Set on a tile that only holds a layout place and is not drawn.
    /// </summary>
    public bool SkipRendering { get; set; }

    public string MonitorId { get; set; }

    private ICommand _navigateToConfigurationCommand;
    /// <summary>
    /// Opens this resource in the configuration module.
    /// </summary>
    public ICommand NavigateToConfigurationCommand => _navigateToConfigurationCommand ??= new DelegateCommand(ExecuteNavigateToConfiguration);

    #endregion

    #region Public methods

    /// <summary>
    /// Called by the factory once the resource model is set.
    /// </summary>
    public virtual void Build()
    {
        _logger ??= _loggerFactory?.GetSystemLogger(GetType().Name);
    }

    /// <summary>
    /// Starts the tile's content once it is placed.
    /// </summary>
    public virtual void Activate()
    {
        IsReady = true;
        IsActivated = true;
    }

    public virtual Task AwaitContentLoad() => Task.CompletedTask;

    /// <summary>
    /// The resource to open in the tile's place: the tile's own one unless it stands for another.
    /// </summary>
    public virtual ResourceModel GetAssociatedResource() => ResourceModel;

    /// <summary>
    /// The tile as an element of an export; null for resources that cannot be exported.
    /// </summary>
    public virtual ExportResourceVm GetExportableVm() => null;


    /// <summary>
    /// Lets the strategy visitor see this tile; camera-like tiles answer with Visit(this).
    /// </summary>
    public virtual void Accept(Helpers.ResourceVmVisitor.ResourceVmVisitor visitor) { }

    public virtual void HandleMove() { }

    public virtual void ClosePopups() { }

    public virtual void HandleVmdcNotifications(VmdcMessage vmdcMessage) { }

    public virtual VmdcResourcePayload GetVmdcResourcePayload() => new VmdcResourcePayload { ResourceId = ResourceModel?.Id ?? Guid.Empty, ResourceType = ResourceModel?.ResourceType ?? default };

    /// <summary>
    /// Tells the video wall of this tile's state; <paramref name="cascade"/> passes it on to the
    /// tiles the resource holds.
    /// </summary>
    public virtual void NotifyVmdcState(bool cascade = false) { }

    public virtual void RequestResourceState(object requestPayload) { }

    public virtual void NotifySyncState(bool minorUpdate = false, bool setActive = false, bool notifyState = false) { }

    public override void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }
        ResourceModel = null;
        DataFabric = null;
        base.Dispose();
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Joins the sync group of the layout under this tile's player session.
    /// </summary>
    protected void AddToGroup()
    {
        DataFabric?.AddToGroup(SessionId);
        _addedToGroup = true;
    }

    protected void NotifyDataFabricAction(FabricContent fabricContent)
    {
        DataFabric?.NotifyState(fabricContent);
    }

    /// <summary>
    /// Tells the layout that a resource was dropped on this tile.
    /// </summary>
    protected void NotifyResourceDrop()
    {
        DataFabric?.Notify(new FabricContent { SenderId = UniqueID.ToString(), Content = this, FabricAction = FabricAction.UpdateMonitoringState });
    }

    protected virtual void ProcessDataFabric(FabricContent fabricContent) { }

    protected virtual void ProcessSyncCommand(FabricContent fabricContent) { }

    protected virtual void ReEvalContextMenu() { }

    protected virtual void ResourceModel_OnObjectUpdate(object sender, ResourceModel e)
    {
        RaisePropertyChanged(nameof(ResourceModel));
        RaisePropertyChanged(nameof(Name));
    }

    protected virtual void ResourceModel_OnObjectDeleted(ResourceModel obj) { }

    protected virtual void _resourceModel_OnStatusChange(object sender, string e) { }

    #endregion

    private void ResourceModel_Deleted(object sender, EventArgs e) => ResourceModel_OnObjectDeleted(sender as ResourceModel);

    private void OnFabricCommand(FabricContent fabricContent)
    {
        if (fabricContent != null && fabricContent.SenderId != UniqueID.ToString())
        {
            ProcessSyncCommand(fabricContent);
        }
    }

    private void OnFabricState(FabricContent fabricContent)
    {
        if (fabricContent != null && fabricContent.SenderId != UniqueID.ToString())
        {
            ProcessDataFabric(fabricContent);
        }
    }

    private void ExecuteNavigateToConfiguration()
    {
        if (ResourceModel == null) return;
        // The configuration module opens the page of the resource's type (a channel's, a door's) at this id; a type
        // no page names goes to the devices page, as the Dashboard's ResourceDetails does.
        var type = Enum.TryParse(ResourceModel.ResourceType.ToString(), out ConfigTypeEnum configType) ? configType : ConfigTypeEnum.ResourceDetails;
        var parameters = new NavigationParameters { { "id", ResourceModel.Id }, { "configType", type } };
        Resolve<INavigationService>()?.Navigate(Modules.ConfigModule, parameters, RegionNames.MainView);
    }
}
