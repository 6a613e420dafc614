/*
 * Saved grid data: template key, container flag and resource states; Json.NET skips CellStates
 * when serializing.
 */
using Newtonsoft.Json;

namespace Dravavik.Monitoring.Persistence;

public class GridVmState 
{
    public bool HasContainer { get; set; } = false;
    public string TemplateKey { get; set; }
    public List<ResourceState> ResourceStates { get; set; }
    [JsonIgnore] public List<ResourceState> CellStates { get; set; }
}
