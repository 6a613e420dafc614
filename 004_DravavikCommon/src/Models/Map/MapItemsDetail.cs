using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents the item data for a map, including general type and mapping specifics.
    /// </summary>
    public class MapItemsDetail
    {
        /// <summary>
        /// Gets or sets the general data for the map, including metadata and properties.
        /// </summary>
        public MapData? Data { get; set; }
        /// <summary>
        /// Gets or sets the type of the map item. This property determines how the imtem is rendered and interacted with on the map.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MapItemObjectType Type { get; set; }
    }

    /// <summary>
    /// Represents the detailed data for an item on the map, including all the necessary information about the type and properties.
    /// </summary>
    public class MapItemsUpdateDetail
    {
        /// <summary>
        /// Gets or sets the data for the item on the map.
        /// </summary>
        public MapDataModel Data { get; set; }

        /// <summary>
        /// Gets or sets the type of the map item. This property determines how the imtem is rendered and interacted with on the map.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MapItemObjectType Type { get; set; }
    }

    /// <summary>
    /// Represents the detailed data model for a map including geographical information, configuration, and other properties related to the map type.
    /// </summary>
    public class MapDataModel
    {
        /// <summary>
        /// Gets or sets the latitude of the map's center point.
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// Gets or sets the longitude of the map's center point.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the type of map item. Properties for MAPTYPEPTZ- ["deviceName", "x", "y", "zoom"] , MAPTYPESTICKYNOTE- ["description", "fillColor", "ptr"]
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MapItemType MapItemType { get; set; }
        /// <summary>
        /// Gets or sets the property bag containing team data and other property related information.
        /// </summary>
        public string? PropertyBag { get; set; }
        /// <summary>
        /// Gets or sets the detail corresponding to the property details.
        /// </summary>
        public object? PropertyBagDetails { get; set; }
        /// <summary>
        /// Gets or sets the resource identifier associated with the map.
        /// </summary>
        public string? ResourceId { get; set; }
        /// <summary>
        /// Gets or sets the rotation angle of the map item. The default value is zero.
        /// If the map item is a device, the value will be in the range between Zero to Three Hundred Sixty or (0 to -360). 
        /// If the map item is a Funnel, value will be Negative One Hundred Eighty to One Hundred Eighty (-180 to 180)
        /// </summary>
        public double Rotation { get; set; } = 0;
        /// <summary>
        /// Gets or sets the scale of the map item.
        /// </summary>
        public double Scale { get; set; }
    }

    /// <summary>
    /// Represents the detailed data for a map based on its data model.
    /// </summary>
    public class MapPropertyBagDetails
    {
        /// <summary>
        /// Gets or sets the coordinates where the map item should be placed when the Map item type is MAPTYPEDRAWING or MAPTYPECIRCLE or MAPTYPEPOLYGON or MAPTYPEPOLYLINE or MAPTYPERECTANGLE
        /// </summary>
        public object[]? Coordinates { get; set; }

        /// <summary>
        /// Gets or sets the map item should be flipped about vertically when the Map item type is MAPTYPEFEATURE?
        /// </summary>
        public bool? Flip { get; set; }

        /// <summary>
        /// Gets or sets the map item should be flipped about horizontally when the Map item type is MAPTYPEFEATURE?
        /// </summary>
        public bool? Flop { get; set; }

        /// <summary>
        /// Gets or Sets the scaled Coordinates of an icon while a map item's scale value is modified or the MapItemType is MAPTYPEFEATURE.
        /// </summary>
        public object? ScaleCoords { get; set; }

        /// <summary>
        /// Gets or Sets the scaled Coordinate value of the polyline, circle, ellipse, polygon, rectangle MapItemTypes, when the map item scale value is modified from the canvas,
        /// </summary>
        /// <example>
        /// <value>
        /// Item MapItemType - MAPTYPEELLIPSE - "680.00000000000011, 255.99999999999994, 94.69802159819822, 126.20681805666501, 0, 0, 1, 1"
        /// </value>
        /// 
        /// <value>
        /// Item MapItemType - MAPTYPERECTANGLE - "458.00000000000165, 137.99999999999972, 191.00000000000202, 141.07169365787482, 0,  0,  1,  1"
        /// </value>
        /// 
        /// <value>
        /// Item MapItemType - MAPTYPEPOLYGON - "627.50000000000586, 297.49999999999909, 321.27782299683986, 225.76433708997593, 0, 0, 1, 1"
        /// </value>
        /// 
        /// <value>
        /// Item MapItemType - MAPTYPEPOLYLINE - "630.50000000000329, 233.49999999999966, 211.18166505629591, 73.452273374819151, 0,  0,  1,  1"
        /// </value>
        /// 
        /// <value>
        /// Item MapItemType - MAPTYPECIRCLE - "642.50000000000114, 257.49999999999909, 50.540927775764334, 50.540927775764334, 0, 0, 1, 1"
        /// </value>
        /// </example>

        public object? ScaleValue { get; set; }

        /// <summary>
        /// Gets or Sets the rotated angle of the map Item.
        /// </summary>
        public double? Rotation { get; set; }

        /// <summary>
        /// Gets or Sets the description for the map Item.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Gets or Sets the color of the map Item's description, whether it is a sticky note, annotation.
        /// </summary>
        public string? DespFontColor { get; set; }

        /// <summary>
        /// Gets or Sets the font size of the map Item description or annotation.
        /// </summary>
        public string? DespFonts { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the map item.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Gets or Sets the resource id for the map.
        /// </summary>
        public string? ResourceId { get; set; }

        /// <summary>
        /// Gets or sets the Fill Color of the shape whether it is polygon, polyline, circle, point, rectangle, ellipse
        /// </summary>
        public string? Fill { get; set; }

        /// <summary>
        /// Gets or sets the Feature type of the feature item on the map.
        /// </summary>
        /// <example>
        /// <value>
        /// "CRASH", "FIRE", "LITTER", "POTHOLE", "TRAF_LIGHT", "TREES"
        /// </value>
        /// </example>
        public string? FeatureType { get; set; }

        /// <summary>
        /// Gets or sets the Shape of the map resource.
        /// </summary>
        public string? Shape { get; set; }
    }

}
