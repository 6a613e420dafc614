using System;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents the Model created for the Funnels of the map.
    /// </summary>
    public class Funnels : MapData
    {
        /// <summary>
        /// Gets or sets the coordinates of the funnel.
        /// </summary>
        public string? Coordinates { get; set; }
        /// <summary>
        /// Gets or sets the type of the funnel.
        /// </summary>
        public string? Type {  get; set; }
    }
}
