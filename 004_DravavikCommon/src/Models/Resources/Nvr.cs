/*
 * Holds a recorder's identity, credentials, endpoint and model details as the server sends them.
 * ServerType, RedundantType and ServerSubType are read and written in JSON as member names through
 * StringEnumConverter, so renaming an enum member changes what is exchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Resources;

/// <summary>
/// A network video recorder registered on the server.
/// </summary>
public class Nvr
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Credentials Credentials { get; set; }
    public EndPoint EndPoint { get; set; }
    public string Model { get; set; }
    public string Version { get; set; }
    public string MacAddress { get; set; }
    public string SystemUniqueId { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public ServerType ServerType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public RedundantType RedundantType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public ServerSubType ServerSubType { get; set; }
}
