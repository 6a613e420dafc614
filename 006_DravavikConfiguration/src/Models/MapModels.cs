/*
 * MapModel and MapUpdateModel share every field through MapCommonModel and differ only in the item
 * list type, MapItemsDetail versus MapItemsUpdateDetail.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Common.Models.Map;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Models;

public class MapModel : MapCommonModel
{
    public List<MapItemsDetail> MapItems { get; set; }
}

public class MapUpdateModel : MapCommonModel
{
    public List<MapItemsUpdateDetail> MapItems { get; set; }
}

public class MapCommonModel
{
    public object Description { get; set; }
    public bool Enabled { get; set; }
    public bool Fixed { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Latitude and Longitude are nullable, so a map may have no position, whereas Zoom is always a
    /// number.
    /// </summary>
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public int MapIconSize { get; set; }
    public MapImage MapImage { get; set; }
    /// <summary>
    /// MapType is written as a name through StringEnumConverter; ResourceType below carries no such
    /// attribute.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MapTypeEnum MapType { get; set; }
    public string Name { get; set; }
    public ResourcePermission[] Permissions { get; set; }
    public ResourceType ResourceType { get; set; }
    public object RestrictedPermissions { get; set; }
    public object ShortcutNumber { get; set; }
    public bool Visible { get; set; }
    public double Zoom { get; set; }
}
