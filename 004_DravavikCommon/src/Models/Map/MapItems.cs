using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents a map item, a central model within the map functionality. Each item's rendering, behavior, and interactions are driven by this item.
    /// </summary>
    public class MapItems
    {
        /// <summary>
        /// Gets or sets the funnel of the MapLayer is the cone shape is placed on a map in the case of Drone Application Funnel is used to show the direction of flight.
        /// </summary>
        public MapDataDetails? Funnels { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the map item.
        /// </summary>
        public string? Id { get; set; }
        /// <summary>
        ///  Gets or sets the image displayed in the funnels
        /// </summary>
        public MapDataDetails? Images { get; set; }
        /// <summary>
        /// Gets or sets the type of the map item. This property determines how the item is rendered and interacted with on the map.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MapItemObjectType Type { get; set; }
        /// <summary>
        /// Gets or Sets the Latitude of the Map Item
        /// </summary>
        public Double? Latitude { get; set; }
        /// <summary>
        /// Gets or Sets the Longitude of the Map Item
        /// </summary>
        public Double? Longitude { get; set; }
        /// <summary>
        /// Gets or Sets the Resource of map Item.
        /// </summary>
        public Resource Resource { get; set; }
      
    }
}
