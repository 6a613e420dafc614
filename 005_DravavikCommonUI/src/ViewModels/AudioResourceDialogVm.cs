/*
 * Keeps the dialog's list in step with the resource stream. On each emission it keeps only the
 * audio entries, maps each one to the factory's cached ResourceVm and wraps it as a selectable
 * row, then hands the new list to the base class, which rebuilds the filtered view.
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

/// <summary>
/// Dialog variant that offers only audio resources, with none of the visibility or playback
/// filtering applied elsewhere.
/// </summary>
public class AudioResourceDialogVm : BaseResourceDialogVm
{
    public AudioResourceDialogVm(IResourceService resourceService, ILocaleService localeService) : base(resourceService)
    {
        LoadResources();
    }

    private void LoadResources()
    {
        // The subscription is stored in _disposable so that the base Dispose can end it. Each
        // emission replaces the whole list instead of merging into it.
        _disposable = _resourceService.ResourceStream.Select(s => s.Where(r => r.ResourceType == ResourceType.Audio)).Subscribe(v =>
        {
            _resourceList = v.Select(k => _resourceVmFactory.GetCachedVm<ResourceVm>(k)).ToList();
            List<SelectableVm<ResourceVm>> itemSource = new();
            itemSource.AddRange(_resourceList.Select(k => new SelectableVm<ResourceVm>(k)).ToList());
            // The old rows are unhooked and emptied before the new list is assigned. The order is
            // then reversed, so a stream of A, B, C is shown as C, B, A.
            ClearResourceCollection();
            itemSource.Reverse();
            ResourceCollection = itemSource;
            foreach (var item in ResourceCollection)
            {
                item.PropertyChanged += ResourceDialogVm_PropertyChanged;
            }
        });
    }

    public override void CommandExecuteChange()
    {
        AddCommand?.RaiseCanExecuteChanged();
    }
}
