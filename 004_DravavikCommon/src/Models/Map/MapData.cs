using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Map;

/// <summary>
/// One item placed on a map.
/// </summary>
public class MapData
{
    public Guid Id { get; set; }
    public string ResourceId { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public MapItemType MapItemType { get; set; }
}
