using System;
using System.Collections.Concurrent;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Services;

/// <summary>
/// One view model per resource for the whole session, shared by the trees, pickers and lists that
/// show a camera; a cell or player builds its own. Dispose (at logout) disposes them all; the
/// factory then starts again empty.
/// </summary>
public class ResourceVmFactory : IResourceVmFactory
{
    private readonly ConcurrentDictionary<Guid, object> _cache = new();

    public T GetCachedVm<T>(ResourceModel resourceModel, ISystemLogger systemLogger) where T : class
    {
        if (resourceModel == null)
        {
            return null;
        }

        return _cache.GetOrAdd(resourceModel.Id, _ => FactoryMethod(resourceModel, systemLogger)) as T;
    }

    /// <summary>
    /// Builds the view model of a resource not cached yet; a module's factory builds its own kinds
    /// (the configuration's ConfigResourceVmFactory).
    /// </summary>
    protected virtual ResourceVm FactoryMethod(ResourceModel resourceModel, ISystemLogger systemLogger) =>
        resourceModel.GetResourceVm(systemLogger, false);

    public void Dispose()
    {
        foreach (var key in _cache.Keys)
        {
            if (_cache.TryRemove(key, out var vm))
            {
                (vm as IDisposable)?.Dispose();
            }
        }
    }
}
