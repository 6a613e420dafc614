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

    public Guid DeviceId { get; set; }
    public Guid NvrId { get; set; }
    public long? ShortcutNumber { get; set; }
    public bool Enabled { get; set; }
    public bool Visible { get; set; }
    public bool Fixed { get; set; }
    public int? EncoderOrder { get; set; }
    public ChangeIcon ChangeIcon { get; set; }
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
