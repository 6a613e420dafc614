using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Services;

/// <summary>
/// The resource service's resource list as cached resource view models (IResourceVmFactory); a
/// late subscriber gets the latest list at once.
/// </summary>
public class CommonEventService : ICommonEventService
{
    public CommonEventService(IResourceService resourceService)
    {
        var stream = resourceService.ResourceStream
            .Select(v => v?.Select(m => m.GetResourceVm(null, true)).Where(m => m != null).ToList() ?? new List<ResourceVm>())
            .Replay(1);
        stream.Connect();
        ResourceStream = stream;
    }

    public IObservable<List<ResourceVm>> ResourceStream { get; }
}
