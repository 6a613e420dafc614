using Dravavik.Common.Models.Partners;

namespace Dravavik.Common.Models.Resources;

/// <summary>
/// A network device (camera, encoder, I/O box, gateway) registered on the server.
/// </summary>
public class Device
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Credentials Credentials { get; set; }
    public EndPoint EndPoint { get; set; }
    public string Vendor { get; set; }
    public string Model { get; set; }
    public string Version { get; set; }
    public string MacAddress { get; set; }
    public string Group { get; set; }
    public bool SyncSetting { get; set; }
    public OverlaySetting OverlaySetting { get; set; }
    public Guid? ProviderId { get; set; }

    /// <summary>
    /// The recorder the device is assigned to, if any.
    /// </summary>
    public Guid? ParentId { get; set; }

    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ServerSubType ServerSubType { get; set; }
}
