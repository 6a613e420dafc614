using System;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// A map that a highlight can link to, as the highlight dialog lists it.
/// </summary>
public class MapOptionVm
{
    public MapOptionVm(ResourceModel map)
    {
        Id = map.Id;
        Name = map.Name;
    }

    public Guid Id { get; }
    public string Name { get; }
}
