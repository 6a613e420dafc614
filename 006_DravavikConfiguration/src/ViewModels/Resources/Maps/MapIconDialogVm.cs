/*
 * Fills both lists from the resource service's loaded resource models, then reads back what the
 * user ticked. LoadSelectedResourceIcons must run first; until then both getters return empty
 * lists. Icons and resources are wrapped in SelectableVm, so the checkboxes bind to each wrapper's
 * IsSelected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// The change-icon dialog: the server's map icons for the selected resource (its current icons
/// picked), and in select-all mode the resources of its type that the picked icons go to.
/// </summary>
public class MapIconDialogVm : ChangeNotifier
{
    private readonly IResourceService _resourceService;
    private List<SelectableVm<ChangeIcon>> _icons = [];
    private List<SelectableVm<ResourceModel>> _resources = [];
    private bool _isSelectAllChangeIcon;

    public MapIconDialogVm(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public ICommand SaveCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand ShowAllresourceIconCommand { get; set; }

    public List<SelectableVm<ChangeIcon>> Icons
    {
        get => _icons;
        set => SetProperty(ref _icons, value);
    }

    public List<SelectableVm<ResourceModel>> Resources
    {
        get => _resources;
        set => SetProperty(ref _resources, value);
    }

    /// <summary>
    /// Switching the mode lets the dialog widen for the resource list.
    /// </summary>
    public bool IsSelectAllChangeIcon
    {
        get => _isSelectAllChangeIcon;
        // The command gets the new mode value.
        set => SetProperty(ref _isSelectAllChangeIcon, value, () => ShowAllresourceIconCommand?.Execute(value));
    }

    public void LoadSelectedResourceIcons(ChangeIcon[] icons, string resourceId)
    {
        // The resource is found by comparing each model's Id string with resourceId. An unknown id
        // gives null, so no icon starts picked and the resource list is empty.
        var resource = _resourceService.ResourceStreamModels.FirstOrDefault(v => v.Id.ToString() == resourceId);
        // Icons are matched by Name, not by instance. A server icon named like one in the
        // resource's ChangeIcon array starts ticked.
        Icons = icons.Select(v => new SelectableVm<ChangeIcon>(v)
        {
            IsSelected = resource?.ChangeIcon?.Any(c => c.Name == v.Name) ?? false
        }).ToList();
        // The list includes the selected resource itself, since it shares its own type.
        Resources = resource == null ? [] : _resourceService.ResourceStreamModels
            .Where(v => v.ResourceType == resource.ResourceType)
            .OrderBy(v => v.Name)
            .Select(v => new SelectableVm<ResourceModel>(v)).ToList();
    }

    public List<ChangeIcon> GetSelectedIcon() => Icons.Where(v => v.IsSelected).Select(v => v.Item).ToList();

    /// <summary>
    /// The ids are strings, in the same Id.ToString() form that LoadSelectedResourceIcons matches
    /// against.
    /// </summary>
    public List<string> GetSelectedResource() => Resources.Where(v => v.IsSelected).Select(v => v.Item.Id.ToString()).ToList();
}
