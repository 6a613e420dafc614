using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents a central resource used within the map-related functionality.  
    /// 
    /// This model is used to populate left-side map lists (e.g., the Maps / Resources panel), manage global map icons for supported map types, and host all items related to a specific map. It also controls how the map is displayed (visibility, zoom, coordinates) and defines its interaction mode (enable/disable).
    /// 
    /// Typical usages:
    /// - Providing global map icons, thumbnails, and other map-related assets.
    /// - Managing the nested map items (markers, overlays, sticky notes, annotations) that belong to the map.
    /// - Supporting CRUD operations on Map resources via list APIs, post/update/delete operations.
    /// - Representing a bookmark that records center latitude/longitude, zoom level, and icon preferences for quick navigation.
    /// </summary>
    public class MapResource
    {
        /// <summary>
        /// Gets or sets the unique string identifier for this map. 
        /// This is typically used when listing, retrieving, updating, or deleting a specific map.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Gets or sets the display name shown for this map in the resource list UI.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the map type (enum), for example: Raster, Leaflet Tile, ArcGIS, VEC-Leaflet Vector Tile, or SeaDream.
        /// Defines how the map is rendered and loaded.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MapTypeEnum MapType { get; set; }
        /// <summary>
        /// Gets or sets the composite image/asset payload that drives visuals and indexing for supported map types (e.g., raster images, OpenStreetMap, SeaDream proprietary format, OfflineVector Tile).
        /// </summary>
        public MapImage MapImage { get; set; }
        /// <summary>
        /// Gets or sets the preferred zoom level when the map is opened.
        /// </summary>
        public Nullable<int> Zoom { get; set; }
        /// <summary>
        /// Gets or sets the latitude coordinate of the map's center.
        /// </summary>
        public Nullable<double> Latitude { get; set; }
        /// <summary>
        /// Gets or sets the longitude coordinate of the map's center.
        /// </summary>
        public Nullable<double> Longitude { get; set; }
        /// <summary>
        /// Gets or sets the collection of items placed on the map (markers, overlays, sticky notes, annotations, etc.).
        /// </summary>
        public List<MapItemsDetail> MapItems { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the map is visible in the map list and on the map render.
        /// </summary>
        public bool Visible { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether map interactions (pan/zoom/draw) are enabled.
        /// </summary>
        public bool Enable { get; set; }
        /// <summary>
        /// Gets or sets the resource type (enum), for example: Map, Server, Camera, ViewTour, preset, etc.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ResourceType ResourceType { get; set; }
        /// <summary>
        /// Gets or sets the restricted permission string associated with this map (used for access control).
        /// </summary>
        public string RestrictedPermissions { get; set; }
        /// <summary>
        /// Gets or sets a human-readable description or notes about the map.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the icon (thumbnail) is locked/fixed and should not be changed by the user.
        /// </summary>
        public bool Fixed { get; set; }
        /// <summary>
        /// Gets or sets the map's permissions (applies to all Map resource types).
        /// </summary>
        public string[] Permissions { get; set; }
        /// <summary>
        /// Gets or sets a custom icon (thumbnail) to use for this map when displayed in the UI.
        /// </summary>
        public string ChangeIcon { get; set; }
        /// <summary>
        /// Gets or sets the order in which the auto-encoder should process images for OpenStreetMap or SeaDream map image formats.
        /// </summary>
        public string EncoderOrder { get; set; }
        /// <summary>
        /// Gets or sets the numeric key used to auto-launch this map; Client supports values from 1 to 9.
        /// </summary>
        public Nullable<long> ShortcutNumber {  get; set; }
        /// <summary>
        /// Gets or sets the map item icon size used to determine margins and element sizing in the UI. 
        /// Supported values: 16, 24 or 32.
        /// </summary>
        public Int32 MapIconSize { get; set; }
    }
}
