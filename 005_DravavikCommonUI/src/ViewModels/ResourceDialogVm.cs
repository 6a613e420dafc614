/*
 * Same loading flow as the audio dialog, but each stream emission is filtered by type and
 * visibility before the cached ResourceVm objects are wrapped, reversed and handed to the base
 * class. The subscription is kept in _disposable so that Dispose can end it.
 */
using Prism.Ioc;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Services;

namespace Dravavik.Common.UI.ViewModels;

public class ResourceDialogVm : BaseResourceDialogVm
{
    public ResourceDialogVm(IResourceService resourceService, ILocaleService localeService) : base(resourceService)
    {
        LoadResources();
    }

    public void LoadResources()
    {
        _disposable = _resourceService.ResourceStream.Subscribe(v =>
        {
            _resourceList = new List<ResourceVm>(v.Where(r =>
            {
                return CanExportResource(r.Visible, r.AllowPlayBackMode, r.ResourceType);
            }).Select(k => _resourceVmFactory.GetCachedVm<ResourceVm>(k)).ToList());
            List<SelectableVm<ResourceVm>> itemSource = new();
            itemSource.AddRange(_resourceList.Select(k => new SelectableVm<ResourceVm>(k)).ToList());
            // Old rows lose their handlers and are emptied before the reversed new list replaces
            // them. Handlers are attached afterwards.
            ClearResourceCollection();
            itemSource.Reverse();
            ResourceCollection = itemSource;
            foreach (var item in ResourceCollection)
            {
                item.PropertyChanged += ResourceDialogVm_PropertyChanged;
            }
        });
    }

    /// <summary>
    /// Cameras and devices need only to be visible. Touring areas and bookmarks also need playback
    /// to be allowed. Every other type, audio included, falls through the switch and is excluded,
    /// so a visible bookmark without playback is left out.
    /// </summary>
    private bool CanExportResource(bool visible, bool allowPlayback, ResourceType resType)
    {
        bool visibleToUser = false;
        switch (resType)
        {
            case ResourceType.Camera:
            case ResourceType.Device:
                visibleToUser = visible;
                break;
            case ResourceType.TouringArea:
            case ResourceType.Bookmark:
                visibleToUser = visible && allowPlayback;
                break;
        }
        return visibleToUser;
    }
}
