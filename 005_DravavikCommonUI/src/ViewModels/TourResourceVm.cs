/*
 * Keeps an ordered snapshot of the resource's tour items and hands them out in an endless cycle
 * through GetNextTour. When the resource model updates, the list is rebuilt on a background task
 * under a lock that the enumerator also takes when reading an item. Deletion is forwarded to
 * listeners through OnDeleted, and an authorization stream keeps AllowConfiguration current until
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.ViewModels;

public class TourResourceVm : ResourceVm
{
    private List<TourItem> _tours;

    private IDisposable _subscription;

    public bool BlockResourceMove { get; set; }
    public event Action<TourResourceVm> OnDeleted;

    private object _syncObject = new object();

    public TourResourceVm()
    {
        // Released in Dispose.
        _subscription = GetAuthZStream().Subscribe(ValidateAuthZ);
    }

    private void ValidateAuthZ(bool state)
    {
        AllowConfiguration = _authZService.AllowConfiguration;
    }

    protected override void ResourceModel_OnObjectUpdate(object sender, ResourceModel e)
    {
        base.ResourceModel_OnObjectUpdate(sender,e);
        // The reload runs on the thread pool, so the update handler returns before _tours is
        // replaced.
        Task.Run(() =>
        {
            lock (_syncObject)
            {
                LoadTourItems();
            }
        });
    }

    protected override void ResourceModel_OnObjectDeleted(ResourceModel obj)
    {
        base.ResourceModel_OnObjectDeleted(obj);
        OnDeleted?.Invoke(this);
    }

    private void LoadTourItems()
    {
        // Sorted by Order; a missing model or item list gives an empty list rather than null.
        _tours = ResourceModel?.TourItems?.OrderBy(t => t.Order).ToList() 
                          ?? new List<TourItem>();
    }

    /// <summary>
    /// Never ends on its own while tours exist: with 3 tours it yields items 0, 1, 2, then resets i
    /// to -1 so the loop increment brings it back to 0, and the caller decides when to stop.
    /// </summary>
    public IEnumerator<TourItem> GetNextTour()
    {
        LoadTourItems();
        if (!_tours.Any())
        {
            yield break;
        }

        for (int i = 0; i < _tours.Count; i++)
        {
            TourItem nextTour;
            lock (_syncObject)
            {
                nextTour = _tours[i];
            }
            yield return nextTour;
            // Reads Count on each pass, so a reload that shortens or grows the list changes where
            // the cycle wraps.
            if ((_tours.Count - 1) <= i)
            {
                i = -1;
            }
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        _subscription?.Dispose();
    }
}
