using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Contracts;
using CommandType = Dravavik.Common.Models.VMDC.CommandType;

namespace Dravavik.Monitoring.ViewModels.Vmdc;

/// <summary>
/// A monitor taking part in the video-matrix wall, shown in a cell of the VMDC tab: its grid index,
/// the state it reports and the layout it shows.
/// </summary>
public class VmdcResourceVm : ResourceVm
{
    private readonly IResourceService _resourceService;
    private readonly IVmdcMonitoringService _vmdcMonitoringService;
    private readonly MonitorInfoResponse _participant;
    private VmdcState _vmdcState;
    private GridVm _gridVm;

    public VmdcResourceVm(MonitorInfoResponse participant, IResourceService resourceService, IVmdcMonitoringService vmdcMonitoringService)
    {
        _participant = participant;
        _resourceService = resourceService;
        _vmdcMonitoringService = vmdcMonitoringService;
    }

    public static VmdcResourceVm GetResourceVm(MonitorInfoResponse participant, IResourceService resourceService)
    {
        return new VmdcResourceVm(participant, resourceService, ContainerLocator.Container.Resolve<IVmdcMonitoringService>());
    }

    /// <summary>
    /// The participant's monitor id.
    /// </summary>
    public new string Id => _participant.Id;

    /// <summary>
    /// The participant's zero-based cell in the VMDC grid.
    /// </summary>
    public int Index => _participant.GridId;

    public string ViewId => _participant.DetachedViewId;

    /// <summary>
    /// The monitor of the VMDC tab that shows this participant.
    /// </summary>
    public MonitorInfoResponse MonitorInfoResponse { get; set; }

    public VmdcState VmdcState
    {
        get => _vmdcState;
        set => SetProperty(ref _vmdcState, value);
    }

    /// <summary>
    /// The layout the participant reported last.
    /// </summary>
    public GridVm GridVm
    {
        get => _gridVm;
        set => SetProperty(ref _gridVm, value);
    }

    /// <summary>
    /// Asks the participant for its layout; its answer comes back through HandleVmdcNotifications.
    /// </summary>
    public override void RequestResourceState(object requestPayload)
    {
        if (requestPayload is not RequestPayload request)
            return;
        _vmdcMonitoringService.Notify(new VmdcMessage
        {
            CommandType = CommandType.Request,
            VmdcCommand = VmdcCommands.RequestBasicLayoutStatus,
            VmdcPayload = new VmdcStatusRequestPayload(request.RequesterViewId)
            {
                RequesterId = request.RequesterId,
                Id = Id,
                ViewId = ViewId,
                GridId = Index
            }
        });
    }

    /// <summary>
    /// A layout report replaces the shown layout; a state report replaces the state.
    /// </summary>
    public override void HandleVmdcNotifications(VmdcMessage vmdcMessage)
    {
        if (vmdcMessage?.VmdcPayload is VmdcChangeLayoutPayload layout && !string.IsNullOrWhiteSpace(layout.LayoutId))
        {
            var previous = GridVm;
            GridVm = new GridVm(_resourceService) { TemplateKey = layout.LayoutId, IsVmdcResource = true, BlockResourceMove = true };
            previous?.Dispose();
        }
        if (vmdcMessage?.VmdcPayload?.VmdcState is VmdcState state)
        {
            VmdcState = state;
        }
    }

    /// <summary>
    /// A participant moved to another cell keeps the layout it showed.
    /// </summary>
    public void UpdateVmdcResourceOnIndexChanged(GridVm gridVm)
    {
        GridVm = gridVm;
    }

    public override void Dispose()
    {
        GridVm?.Dispose();
        base.Dispose();
    }
}
