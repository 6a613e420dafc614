/*
 * Lists every video-source resource from IResourceService.ResourceStreamModels, sorted by name, as
 * items to tick, and tracks whether the ticked set differs from the ids given to Load. Load
 * replaces both the list and that baseline; each item's IsSelected change recomputes the dirty
 * flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.PartnerResources;

/// <summary>
/// The video channels a partner resource is related to, to tick: dirty while the ticked channels
/// differ from the loaded ones.
/// </summary>
public class ResourceTreeVm : ChangeNotifier
{
    private readonly IResourceService _resourceService;
    private List<SelectableVm<ResourceModel>> _items = new();
    private HashSet<Guid> _loadedIds = new();

    public ResourceTreeVm(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public List<SelectableVm<ResourceModel>> Items
    {
        get => _items;
        private set => SetProperty(ref _items, value);
    }

    public void Load(IEnumerable<Guid> selectedIds)
    {
        // Handlers come off the old items before the list is replaced, so a discarded item cannot
        // change the dirty flag. A null id list gives an empty baseline.
        _items.ForEach(v => v.PropertyChanged -= Item_PropertyChanged);
        _loadedIds = new HashSet<Guid>(selectedIds ?? []);
        Items = _resourceService.ResourceStreamModels
            .Where(v => v.ResourceType == ResourceType.VideoSource)
            .OrderBy(v => v.Name)
            .Select(v => new SelectableVm<ResourceModel>(v) { IsSelected = _loadedIds.Contains(v.Id) })
            .ToList();
        _items.ForEach(v => v.PropertyChanged += Item_PropertyChanged);
        ResetChangeStatus();
    }

    public List<Guid> GetSelectedIds() => _items.Where(v => v.IsSelected).Select(v => v.Item.Id).ToList();

    private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SelectableVm<ResourceModel>.IsSelected))
        {
            // The set comparison ignores order and duplicates. Example: baseline {A, B}; ticking C
            // makes the tree dirty, unticking C again makes it clean.
            SetDirty(!_loadedIds.SetEquals(GetSelectedIds()));
        }
    }
}
