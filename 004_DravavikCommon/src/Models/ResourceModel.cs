using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models;

/// <summary>
/// A resource of the server (camera channel, view, map, tour, relay, alarm monitor, ...) as the
/// resources API returns it, with the client-side state kept beside it.
/// </summary>
public class ResourceModel
{
    private EventState _eventState;

    /// <summary>
    /// Raised with the updated model when the server changes this resource.
    /// </summary>
    public event EventHandler<ResourceModel> OnObjectUpdate;

    /// <summary>
    /// Raised when the server deletes this resource.
    /// </summary>
    public event EventHandler OnObjectDeleted;

    /// <summary>
    /// Raised with the name of the property whose state changed, e.g. EventState.
    /// </summary>
    public event EventHandler<string> OnStatusChange;

    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public ResourceType ResourceType { get; set; }

    /// <summary>
    /// Empty for resources without a device or recorder; a null from the server leaves them empty.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Guid DeviceId { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Guid NvrId { get; set; }
    public long? ShortcutNumber { get; set; }

    /// <summary>
    /// The numeric id as text, empty when there is none.
    /// </summary>
    [JsonIgnore]
    public string ShortcutNumberString => ShortcutNumber?.ToString() ?? string.Empty;

    public bool Enabled { get; set; }
    public bool Visible { get; set; }
    public bool Fixed { get; set; }
    public string EncoderOrder { get; set; }
    public string Remark { get; set; }
    public ChangeIcon[] ChangeIcon { get; set; }

    // Camera channel fields
    public bool AllowLiveMode { get; set; }
    public bool AllowPlayBackMode { get; set; }
    public bool SupportsMuseumSearch { get; set; }
    public bool AlSupportedCamera { get; set; }
    public string[] SourceProperties { get; set; }
    public DewarpSettingsModel DewarpSettingsModel { get; set; }

    /// <summary>
    /// A 360 camera is marked by the "Camera360" entry in SourceProperties (006 Camera360SettingVm sets it).
    /// </summary>
    public bool Camera360Enabled => SourceProperties?.Contains("Camera360") == true;

    public bool AllowPTZMode { get; set; }
    public MaskData[] Masks { get; set; }
    public VideoSensor VideoSensor { get; set; }

    // View, tour, procedure and web page fields
    public Guid LayoutId { get; set; }
    public LayoutItem[] LayoutItems { get; set; }
    public ViewItem[] ViewItems { get; set; }
    public TourItem[] TourItems { get; set; }
    public Action[] Actions { get; set; }
    public string UrlLink { get; set; }
    public VAXDoor VAXDoor { get; set; }
    public VaxActionPlan VaxActionPlan { get; set; }
    public VaxOutputModel VaxOutput { get; set; }

    [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
    public AllowedContent[] AllowedContent { get; set; }

    [JsonConverter(typeof(TimeSpanConverter))]
    public TimeSpan RefreshInterval { get; set; }

    // Map fields
    [JsonConverter(typeof(StringEnumConverter))]
    public MapTypeEnum MapType { get; set; }
    public MapImage MapImage { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public int MapIconSize { get; set; }
    public List<MapItemsDetail> MapItems { get; set; }

    [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
    public ResourcePermission[] Permissions { get; set; }

    [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
    public ResourcePermission[] RestrictedPermissions { get; set; }

    // Alarm monitor fields
    public int? MonitorId { get; set; }
    public string MonitorName { get; set; }
    public string ClientMachineName { get; set; }
    public string LayoutSetting { get; set; }
    public string UserName { get; set; }
    public int TileNumber { get; set; }
    public int GridId { get; set; }
    public bool IsEnable { get; set; }
    public bool IsAutoLayout { get; set; }
    public string DetachedViewId { get; set; }
    public VmdcMonitorExtraData VmdcExtraData { get; set; }

    /// <summary>
    /// Set on a deleted record that the server still lists (006 AlarmDetailVm leaves such procedures out).
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// The live state the server last reported; a change raises OnStatusChange.
    /// </summary>
    [JsonIgnore]
    public EventState EventState
    {
        get => _eventState;
        set
        {
            _eventState = value;
            OnStatusChange?.Invoke(this, nameof(EventState));
        }
    }

    [JsonIgnore] public bool IsOffline { get; set; }
    [JsonIgnore] public bool UseDeviceUrl { get; set; }
    [JsonIgnore] public bool CanShowOnMap { get; set; }

    public void NotifyObjectUpdate(ResourceModel updatedModel)
    {
        OnObjectUpdate?.Invoke(this, updatedModel);
    }

    public void NotifyObjectDeleted()
    {
        OnObjectDeleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Changes the kind of this resource, e.g. a removed live channel that stays as a playback one.
    /// </summary>
    public void UpdateResourceType(ResourceType resourceType)
    {
        ResourceType = resourceType;
        OnStatusChange?.Invoke(this, nameof(ResourceType));
    }
}
