/*
 * Saved state of one grid resource: identity, source type, tile position, hash and maximized flag.
 * Json.NET leaves LifeSpan out of serialized output.
 */
using Newtonsoft.Json;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Monitoring.Persistence;

public class ResourceState
{
    public Guid? Id { get; set; }
    public SourceType SourceType { get; set; }
    public int TileNumber { get; set; }
    [JsonIgnore] public int LifeSpan { get; set; }
    public int HashCode { get; set; }
    public bool? IsMaximized { get; set; }
}
