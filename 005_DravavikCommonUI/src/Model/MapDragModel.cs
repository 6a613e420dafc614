using System;

namespace Dravavik.Common.UI.Model;

/// <summary>
/// What the map page puts on a drag that starts on the map: the map item dragged.
/// </summary>
public class MapDragModel
{
    public Guid Id { get; set; }
    public string Type { get; set; }
}
