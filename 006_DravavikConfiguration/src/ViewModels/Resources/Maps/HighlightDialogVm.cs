/*
 * Holds the map choices of the add-highlight dialog and the one picked. LoadResources fills the
 * choices, and Cleanup clears both, so the next opening starts with nothing selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// The add-highlight dialog: the maps a highlight can link to; saving with none picked adds an
/// unlinked highlight.
/// </summary>
public class HighlightDialogVm : ChangeNotifier
{
    private List<MapOptionVm> _mapOptions;
    private MapOptionVm _selectedMapOption;

    public ICommand DialogCancelCommand { get; set; }
    public ICommand DialogSaveCommand { get; set; }

    public List<MapOptionVm> MapOptions
    {
        get => _mapOptions;
        set => SetProperty(ref _mapOptions, value);
    }

    public MapOptionVm SelectedMapOption
    {
        get => _selectedMapOption;
        set => SetProperty(ref _selectedMapOption, value);
    }

    public void LoadResources(List<ResourceModel> maps)
    {
        // Sorted by name with the default culture-sensitive string comparer, each map wrapped in a
        // new MapOptionVm.
        MapOptions = maps.OrderBy(v => v.Name).Select(v => new MapOptionVm(v)).ToList();
    }

    public void Cleanup()
    {
        SelectedMapOption = null;
        MapOptions = null;
    }
}
