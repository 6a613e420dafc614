/*
 * Builds a grouped, filtered list of partner resources. LoadResources stores the resource types,
 * runs Refresh and picks a selection. Refresh keeps the service's resources of those types whose
 * name contains FilterText (ignoring case), sorts them by name and groups them under the name of
 * their device. A FilterText change reruns Refresh but leaves SelectedItem as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.PartnerResources;

/// <summary>
/// The partner resources of the kinds a partner-resource section shows, grouped under the device
/// (partner) that reports them and filtered by name; a click selects one.
/// </summary>
public class PartnerResourceTreeVm : ChangeNotifier
{
    private readonly IResourceService _resourceService;
    /// <summary>
    /// Empty until LoadResources, so a Refresh before it lists no resources.
    /// </summary>
    private ResourceType[] _resourceTypes = [];
    private List<IGrouping<string, ResourceModel>> _groups = new();
    private ResourceModel _selectedItem;
    private string _filterText = string.Empty;
    private DelegateCommand<ResourceModel> _selectedItemCommand;

    public PartnerResourceTreeVm(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public List<IGrouping<string, ResourceModel>> Groups
    {
        get => _groups;
        private set => SetProperty(ref _groups, value);
    }

    public ResourceModel SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    public string FilterText
    {
        get => _filterText;
        set => SetProperty(ref _filterText, value, Refresh);
    }

    public DelegateCommand<ResourceModel> SelectedItemCommand => _selectedItemCommand ??= new DelegateCommand<ResourceModel>(v => SelectedItem = v);

    /// <summary>
    /// Lists the resources of these types and selects the one with selectId, else the first.
    /// </summary>
    public void LoadResources(ResourceType[] resourceTypes, Guid? selectId = null)
    {
        _resourceTypes = resourceTypes;
        Refresh();
        var items = Groups.SelectMany(v => v).ToList();
        // With no selectId, the current selection's Id is looked up again, so a resource still
        // listed stays selected; otherwise the first resource of the first group is taken, or null
        // if none are listed.
        SelectedItem = items.FirstOrDefault(v => v.Id == (selectId ?? SelectedItem?.Id)) ?? items.FirstOrDefault();
    }

    private void Refresh()
    {
        // Without a device list, every group key becomes the empty string, so all resources fall
        // into one group.
        var devices = _resourceService.DevicesStreamModels ?? [];
        Groups = _resourceService.ResourceStreamModels
            .Where(v => _resourceTypes.Contains(v.ResourceType)
                        && (string.IsNullOrEmpty(FilterText) || v.Name?.Contains(FilterText, StringComparison.OrdinalIgnoreCase) == true))
            .OrderBy(v => v.Name)
            .GroupBy(v => devices.FirstOrDefault(d => d?.Id == v.DeviceId)?.Name ?? string.Empty)
            .OrderBy(v => v.Key)
            .ToList();
    }
}
