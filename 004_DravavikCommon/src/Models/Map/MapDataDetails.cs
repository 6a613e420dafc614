using System;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents the data details of a map item, such as funnels and images.
    /// </summary>
    public class MapDataDetails : MapData
    {
        /// <summary>
        /// Gets or sets the coordinates of the map item.
        /// </summary>
        public string? Coordinates { get; set; }
        /// <summary>
        /// Gets or sets the type of the map item data.
        /// </summary>
        public string? Type { get; set; }
    }
}
