using Dravavik.Common.Models;
using Dravavik.Common.Models.Map;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// One item placed on the map being edited (a resource, a sticky note, a highlight ...), as the
/// map page reports it when it is added or removed.
/// </summary>
public class MapItemsVm
{
    public MapData Data { get; set; }
    public MapItemObjectType Type { get; set; }

    /// <summary>
    /// The page sends copies: items are the same when they place the same resource.
    /// </summary>
    public override bool Equals(object obj) => obj is MapItemsVm other && other.Data?.ResourceId == Data?.ResourceId;

    public override int GetHashCode() => Data?.ResourceId?.GetHashCode() ?? 0;
}
