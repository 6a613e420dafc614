using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// One item placed on a map.
    /// </summary>
    public class MapData
    {
        public Guid Id { get; set; }
        public string ResourceId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MapItemType MapItemType { get; set; }

        // Where and how the item stands on the map; the 006 map editor saves them back (MapDataModel).
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string PropertyBag { get; set; }
        public object PropertyBagDetails { get; set; }
        public double Rotation { get; set; }
        public double Scale { get; set; }
    }
}
