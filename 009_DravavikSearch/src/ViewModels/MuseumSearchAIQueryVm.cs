/*
 * Drives the AI object-type filter: three fixed AIObject entries, a check-all toggle that pushes
 * its value to every entry, and a selection hook that recomputes check-all without touching the
 * entries.
 */
using Dravavik.Common.UI.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Dravavik.Search.ViewModels;

public class MuseumSearchAIQueryVm: LocaleVm
{
    private bool _checkAll;  
    public MuseumSearchAIQueryVm()
    {
        var aiObjects = new List<string> { "People", "Vehicle", "Animal" };
        // ToList keeps one set of instances, so IsSelected changes persist. IconKey is the name
        // plus "Icon", for example "PeopleIcon".
        AIObjects = aiObjects.Select(m => new AIObject
        {
            Name = m,
            DisplayName = _localeService.GetLocaleStringByDisplayText(m),
            IconKey = m + "Icon"
        }).ToList();
    }

    public bool ObjectTypeSearch => AIObjects.Any(m => m.IsSelected);

    /// <summary>
    /// Null, not an empty list, when nothing is selected.
    /// </summary>
    public List<string> SelectedObjectTypes => !ObjectTypeSearch ? null : AIObjects.Where(m => m.IsSelected).Select(m => m.Name).ToList();

    public IEnumerable<AIObject> AIObjects { get; }

    public bool CheckAll
    {
        get => _checkAll;
        set => SetProperty(ref _checkAll, value, () =>
        {
            foreach (var ob in AIObjects)
            {
                ob.IsSelected = value;
            }
        });
    }

    public void OnAIObjectSelectionChanged()
    {
        // Writes the field directly so the setter's loop leaves the entries alone. Example: 2 of 3
        // selected gives false, and both stay selected.
        _checkAll =  AIObjects.Count() == AIObjects.Count(m => m.IsSelected);
        RaisePropertyChanged(nameof(CheckAll));
    }

    public void ResetAlFilter()
    {
        CheckAll = false;
        // Cleared explicitly because SetProperty skips its callback when CheckAll is already
        // false.
        foreach (var ob in AIObjects)
        {
            ob.IsSelected = false;
        }
    }
}
