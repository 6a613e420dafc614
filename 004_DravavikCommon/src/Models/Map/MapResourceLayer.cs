using System.Net.Http.Headers;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents the layer names used in the map functionality.
    /// </summary>
    public class LayerName
    {
        /// <summary>
        /// Gets or sets the name of the map background image layer.
        /// </summary>
        public string MapLayer { get; set; } = "bgMapImageLayer";
        /// <summary>
        /// Gets or sets the name of the camera images layer.
        /// </summary>
        public string CameraLayer { get; set; } = "cameraImagesLayer";
        /// <summary>
        /// Gets or sets the name of the funnel layer for the Funnel.
        /// </summary>
        public string FunnelLayer { get; set; } = "funnelLayer";
        /// <summary>
        /// Gets or sets the name of the linked maps layer.
        /// </summary>
        public string LinkedMapsLayer { get; set; } = "linkedMapsLayer";
        /// <summary>
        /// Gets or sets the name of the layer where sticky notes are placed on the map.
        /// </summary>
        public string StickyNotesLayer { get; set; } = "stickyNotesLayer";
        /// <summary>
        /// Gets or sets the name of the layer where the FOV, STREAM, PRESET are placed on the map.
        /// </summary>
        public string ViewLayer { get; set; } = "viewLayer";
    }

    /// <summary>
    /// Represents the panel configuration for the map.
    /// </summary>
    public class MapPanels
    {
        /// <summary>
        /// Gets or Sets the Left position of the Map panel.
        /// </summary>
        public double Left { get; set; }
        /// <summary>
        /// Gets or Sets the Top position of the map panel.
        /// </summary>
        /// 
        public double Top { get; set; } = 20;
    }
}
