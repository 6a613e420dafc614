/*
 * Defines the message and payload types passed for Vmdc commands. A VmdcMessage pairs an optional
 * CommandType and a VmdcCommands value with one VmdcPayload. Every payload inherits Id and ViewId
 * from VmdcContext, plus layout, grid, monitor, cell, state and permission fields from
 * VmdcPayload, and each subclass adds what its command needs. Request payloads must be built with
 * the requesting view's id, and resource payloads can carry a VmdcPlayerPayload with a player's
 * time, speed, mode and view settings. VmdcWindowState holds a window's saved state.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;

namespace Dravavik.Common.Models.VMDC
{
    public class VmdcMessage
    {

        /// <summary>
        /// Nullable, so a message may carry no CommandType, while VmdcCommand always holds a value.
        /// </summary>
        public CommandType? CommandType { get; set; }
        /// <summary>
        /// Typed as the base VmdcPayload, so a reader has to cast to the concrete subclass to reach
        /// its added members.
        /// </summary>
        public VmdcPayload VmdcPayload { get; set; }
        public VmdcCommands VmdcCommand { get; set; }
    }

    public class VmdcContext
    {
        public string Id { get; set; }
        public string ViewId { get; set; }
    }

    /// <summary>
    /// VmdcPlayerPayload, VmdcPermissions and VmdcWindowState do not derive from this class; every
    /// other payload below does.
    /// </summary>
    public class VmdcPayload : VmdcContext
    {
        public string LayoutId { get; set; }
        public int GridId { get; set; }
        public int MonitorId { get; set; }
        /// <summary>
        /// Nullable, so a payload can leave the state unset.
        /// </summary>
        public VmdcState? VmdcState { get; set; }
        public VmdcPermissions VmdcPermissions { get; set; }
        /// <summary>
        /// This CellId is separate from VmdcPlayerPayload.CellId. A resource payload carries both,
        /// and nothing here keeps them equal.
        /// </summary>
        public int CellId { get; set; }
        public bool IsMaximized { get; set; }
    }

    /// <summary>
    /// Passes a folder's resources as a list of ids, with the folder's ResourceType optional.
    /// </summary>
    public class VmdcFolderDroppedPayload : VmdcPayload
    {
       public List<Guid> ResourceIds { get; set; }
       public ResourceType? FolderType { get; set; }
    }

    public class VmdcStateChangePayload : VmdcPayload
    {
        public bool AllowDrop { get; set; }
    }

    public class VmdcPreservedStatePayload : VmdcPayload
    {
        /// <summary>
        /// Typed as object, so Json.NET reads it back as a JSON token, not as the original type.
        /// </summary>
        public object VmMonitoringState { get; set; }
    }

    /// <summary>
    /// There is no parameterless constructor, so every request must name the requesting view.
    /// Json.NET builds it through this constructor by matching the requesterViewId parameter to the
    /// RequesterViewId property.
    /// </summary>
    public class RequestPayload : VmdcPayload
    {
        public RequestPayload(string requesterViewId)
        {
            RequesterViewId = requesterViewId;
        }

        public string RequesterViewId { get; set; }
        public string RequesterId { get; set; }
    }

    /// <summary>
    /// Adds no members, so only its type tells it apart from a status request.
    /// </summary>
    public class VmdcResourceRequestPayload : RequestPayload
    {
        public VmdcResourceRequestPayload(string requesterViewId) : base(requesterViewId)
        {
        }
    }

    /// <summary>
    /// Adds no members, so only its type tells it apart from a resource request.
    /// </summary>
    public class VmdcStatusRequestPayload : RequestPayload
    {
        public VmdcStatusRequestPayload(string requesterViewId) : base(requesterViewId)
        {
        }

    }

    public class VmdcParticipantsPayload : VmdcPayload
    {
        public List<MonitorInfoResponse> ParticipantList { get; set; }
    }
    /// <summary>
    /// Carries a cell count, a refresh flag and one resource payload per entry in
    /// VmdcResourcePayloadList.
    /// </summary>
    public class VmdcChangeLayoutPayload : VmdcPayload
    {
        public int CellCount { get; set; }

        public bool RefreshView { get; set; }

        public List<VmdcResourcePayload> VmdcResourcePayloadList { get; set; }
    }

    public class VmdcSwapResourcePlayload : VmdcPayload
    {
        public int SwapCellId { get; set; }
    }

    public class VmdcUndoPayload : VmdcPayload
    {
        public MonitorInfoResponse TargetMonitor { get; set; }
    }

    /// <summary>
    /// An empty subclass; only its type sets it apart from a plain VmdcPayload.
    /// </summary>
    public class VmdcStopAllPayload : VmdcPayload
    {

    }

    public class VmdcResourcePayload : VmdcPayload
    {
       public ResourceType ResourceType { get; set; }
        /// <summary>
        /// A Guid here, while the mask and 360 payloads carry ResourceId as a string.
        /// </summary>
        public Guid ResourceId { get; set; }
        public VmdcPlayerPayload VmdcPlayerPayload { get; set; }
    }

    public class VmdcViewPayload : VmdcResourcePayload
    {
        public int CellCount { get; set; }
    }

    public class VmdcPlayFromTimePayload : VmdcPayload
    {
        public int PlayFromTime { get; set; }
    }

    public class VmdcPlayerPayload
    {
        /// <summary>
        /// Typed as object, so after a JSON round trip it holds a JSON token or a primitive, not
        /// its original type.
        /// </summary>
        public object ContextId { get; set; }
        public int CellId { get; set; }
        public ResourceType ResourceType { get; set; }
        public Guid ResourceId { get; set; }
        public double Speed { get; set; }
        /// <summary>
        /// StartTime and SeekTime are non-nullable, so unset values read as DateTime.MinValue.
        /// </summary>
        public DateTime StartTime { get; set; }
        public bool IsOnLoopMode { get; set; }
        public bool IsOnSlowSpeed { get; set; }
        public PlayerMode PlayerMode { get; set; }
        public DateTime SeekTime { get; set; }
        public bool MaskOn { get; set; }
        /// <summary>
        /// Nullable, unlike the other flags here, so an unset value differs from false.
        /// </summary>
        public bool? IsOnPlaybackMode { get; set; }
        public bool IsDigitalZoomOn { get; set; }

        public bool Camera360Enabled { get; set; }
        /// <summary>
        /// LoopInfo keeps its times in public fields, which Json.NET still writes and reads.
        /// </summary>
        public LoopInfo LoopInfo { get; set; }
        public ViewType ViewType { get; set; }
        public bool IsSyncModeOn { get; set; }
        public bool DrawLiveRecording { get; set; }
    }

    public class VmdcMaskPayload : VmdcPayload
    {
        public ResourceType ResourceType { get; set; }
        public string ResourceId { get; set; }
        public bool MaskOn { get; set; }
    }

    public class Vmdc360CameraPayload : VmdcPayload
    {
        public ResourceType ResourceType { get; set; }
        public string ResourceId { get; set; }
        public bool Camera360Enabled { get; set; }
        public ViewType ViewType { get; set; }
    }

    /// <summary>
    /// Every flag defaults to false, so a new instance grants nothing until a flag is set to true.
    /// </summary>
    public class VmdcPermissions
    {
        public bool AllowExport { get; set; }
        public bool AllowBookMark { get; set; }
        public bool AllowCreateBookMark { get; set; }
        public bool AllowEditDeleteBookMark { get; set; }

        public bool AllowCreateSnapshot { get; set; }
        public bool AllowSearch { get; set; }
        public bool AllowConfiguration { get; set; }

        public bool AllowOverrideMasking { get; set; }
    }

    public class VmdcWindowState
    {
        /// <summary>
        /// The only explicit JSON name in this class; the other members keep their C# names.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("applicationStateSnapshot")]
        public String ApplicationStateSnapshot { get; set; }

        /// <summary>
        /// Both states are typed as object, so Json.NET reads them back as JSON tokens.
        /// </summary>
        public object TabContentVmState { get; set; }

        public object MonitoringVmState { get; set; }

        public bool AllowDropOnVmdcOther { get; set; }
        /// <summary>
        /// Nullable, so an unset value can be told apart from false.
        /// </summary>
        public bool? IsMainMonitor { get; set; }

        public DateTime? CreatedOn { get; set; }
    }
}
