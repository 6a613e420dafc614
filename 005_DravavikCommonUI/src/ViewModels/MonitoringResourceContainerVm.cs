/*
 * Groups the tiles of several resources into one tile, passing cascaded video-wall state
 * notifications to each child and disposing the children along with itself.
 */
using System.Collections.Generic;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A tile that holds the tiles of several resources (a view, a group of a tree).
/// </summary>
public class MonitoringResourceContainerVm : ResourceVm
{
    public MonitoringResourceContainerVm()
    {
    }

    public MonitoringResourceContainerVm(IList<ResourceVm> resources)
    {
        Resources = resources;
    }

    private IList<ResourceVm> _resources = new List<ResourceVm>();
    public IList<ResourceVm> Resources
    {
        get => _resources;
        // A null assignment becomes an empty list, so the loops below never meet a null
        // collection.
        set => SetProperty(ref _resources, value ?? new List<ResourceVm>());
    }

    public override void NotifyVmdcState(bool cascade = false)
    {
        // Without cascade this tile sends nothing.
        if (cascade)
        {
            foreach (var resource in Resources)
            {
                resource?.NotifyVmdcState(true);
            }
        }
    }

    public override void Dispose()
    {
        // A second Dispose returns here without disposing the children again.
        if (IsDisposed) return;
        foreach (var resource in Resources)
        {
            resource?.Dispose();
        }
        base.Dispose();
    }
}
