using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents a resource placed on a map, encapsulating properties related to its configuration, streaming and views.
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// Gets or sets the unique identifier of the resource.
        /// </summary>
        public string? Id { get; set; }
        /// <summary>
        /// Gets or Sets a boolean value indicating whether the resource can be dragged anywhere within the console.
        /// </summary>
        /// <example>
        /// true, false
        /// </example>
        public bool? isDraggableOntoView { get; set; }
        /// <summary>
        /// Gets or sets the name of the resource.
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// Gets or sets the type of the resource, represented as a string.
        /// </summary>
        public string? ResourceType { get; set; }
        /// <summary>
        /// Gets or Sets the ServerId for the resource request.
        /// </summary>
        public string? ServerId { get; set; }
        /// <summary>
        /// Gets or sets the server resource type associated with the resource.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ResourceType ServerResourceType { get; set; }
        /// <summary>
        /// Gets or Sets the NvrId for the resource of the resource. (used for Device).
        /// </summary>
        public string? NvrId { get; set; }
        /// <summary>
        /// Gets or Sets the Streamable property of the resource.
        /// Indicates whether this resource supports streaming functionality.
        /// 
        /// <example>
        /// 
        /// <value>If true then stream command can be issued to do streaming.</value>
        /// 
        /// <value>If false then device will not be able to do streaming.</value>
        /// 
        /// 
        /// </example>
        /// </summary>
        public bool? Streamable { get; set; }

        /// <summary>
        /// Gets or Sets the Stream Ids of the resource.
        /// </summary>
        public string[]? StreamIds { get; set; }

        /// <summary>
        /// Gets or Sets a boolean value indicating whether the resource is visible.
        /// </summary>
        /// <example>
        /// true, false
        /// </example>
        public bool? Visible { get; set; }

        /// <summary>
        /// Gets or Sets the Original Tour Id of the resource.
        /// </summary>
        public string? OriginalTourId { get; set; }

        /// <summary>
        /// Gets or sets the array of view items associated with the resource.
        /// <example>
        /// [
        /// {
        ///  "LayoutItemId": "3B6D1B70-1B3B-4B3B-8D3F-4A94FE93D1D8",
        ///  "ResourceId": "DEF456"
        /// },
        /// {
        ///  "LayoutItemId": "772F1B70-1B3B-4B3B-8D3F-4A94FE93D1D8",
        ///  "ResourceId": "ABC123"
        /// }
        /// ]
        /// </example>
        /// </summary>
        public ViewItems[]? ViewItems { get; set; }

        /// <summary>
        /// Gets or sets the array of tour items, which define the sequence of views a VIEWTOUR resource include.
        /// <example>
        /// [
        /// {
        /// "DwellTime": 10,
        /// "Order": 0,
        /// "ViewId": "235756DB-A073-474F-8263-08A9D1EF2FFD"
        /// }
        /// ]
        /// </example>
        /// </summary>
        public TourItem[]? tourItems { get; set; }

        /// <summary>
        /// Gets or sets the array of views, which define the layout configurations for view resources. For a VIEW resource- The first entry in the array represents the default layout, while subsequent entries are alternative layouts.
        /// <example>
        /// [
        /// {
        /// "Id": "235756DB-A073-474F-8263-08A9D1EF2FFD",
        /// "Name": "View 5",
        /// "OrderIndex": 0,
        /// "ViewId": "cfc9dd04-64cc-4159-9bd7-74b52218f525",
        /// "Visible": true
        ///  }
        /// ]
        /// </example>
        /// </summary>
        public View[]? Views { get; set; }

        /// <summary>
        /// Gets or Sets the source properties of the resource.
        /// </summary>
        public string[]? SourceProperties { get; set; }

        /// <summary>
        /// Gets or sets the name of the NVR instance associated with the resource.
        /// </summary>
        public string? NvrName { get; set; }
        /// <summary>
        /// Gets or sets the status of the resource, indicating its current operational state.
        /// </summary>
        public string? Status { get; set; }
        /// <summary>
        /// Gets or sets the list of saved positions for the resource, usually represented by a code.
        /// </summary>
        public List<PresetDetails>? Presets { get; set; }
        /// <summary>
        /// Gets or sets a boolean value indicating whether the device supports PTZ (Pan-Tilt-Zoom) functionality.
        /// <example>
        /// true – Indicates that the device supports PTZ controls.
        /// false – Indicates that the device does not support PTZ.
        /// </example>
        /// </summary>
        public bool IsPTZ { get; set; }
        /// <summary>
        /// Gets or sets the information about icon changes.
        /// </summary>
        public ChangeIcon[]? ChangeIcon { get; set; }
        /// <summary>
        /// Gets or sets a boolean value indicating whether the resource is activated.
        /// </summary>
        public bool IsActivated { get; set; }
        /// <summary>
        /// Gets or sets a boolean value indicating whether playback operations are allowed on the resource.
        /// </summary>
        public bool IsPlaybackAllowed { get; set; }
        /// <summary>
        /// Gets or sets a boolean value indicating whether live streaming operations are allowed on the resource.
        /// </summary>
        public bool IsLiveAllowed { get; set; }
    }

    /// <summary>
    /// Represents the view items associated with a resource on the map.
    /// </summary>
    public class ViewItems
    {
        /// <summary>
        /// Gets or sets the unique identifier of the layout item.
        /// </summary>
        public Guid LayoutItemId { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the associated resource.
        /// </summary>
        public Guid ResourceId { get; set; }
    }

    /// <summary>
    /// Represents the tour items that define the sequence of views in a tour.
    /// </summary>
    public class TourItems
    {
        /// <summary>
        /// Gets or sets the dwell time of the tour item, representing the duration the view is displayed.
        /// </summary>
        public int DwellTime { get; set; }
        /// <summary>
        /// Gets or sets the order number of the tour item, defining its sequence in the tour.
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the view associated with the tour item.
        /// </summary>
        public Guid ViewId { get; set; }
    }

    /// <summary>
    /// Represents a view, which can define different layout configurations for a map.
    /// </summary>
    public class View
    {
        /// <summary>
        /// Gets or sets the unique identifier of the view.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Gets or Sets a boolean value indicating whether the resource can be dragged anywhere within the console.
        /// </summary>
        /// <example>
        /// true, false
        /// </example>
        public bool? isDraggableOntoView { get; set; }
        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// Gets or sets the order index of the view.
        /// </summary>
        public int OrderIndex;
        /// <summary>
        /// Gets or sets the server View Id.
        /// </summary>
        public Guid ViewId { get; set; }
        /// <summary>
        /// Gets or sets a boolean value indicating whether the resource is visible.
        /// </summary>
        /// <example>
        /// true, false
        /// </example>
        public bool Visible { get; set; }
        /// <summary>
        /// A public field, not a property, that Newtonsoft.Json still reads and writes under the
        /// key "ResourceType". Unlike Resource.ServerResourceType it has no enum converter, so any
        /// string the server sends is accepted as is, and it stays null when the key is absent.
        /// </summary>
        public string ResourceType;
    }
}
