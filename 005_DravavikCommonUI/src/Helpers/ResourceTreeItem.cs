using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// A resource in a resource tree. Selecting it runs SelectedItemCommand with the item; its tile
/// view model is built on first use.
/// </summary>
public class ResourceTreeItem : LocaleVm, ICollectionObject
{
    private readonly ISystemLogger _systemLogger;
    private readonly IResourceVmFactory _resourceVmFactory;
    private ResourceVm _resourceVm;

    public ResourceTreeItem(ResourceModel resourceModel, ISystemLogger systemLogger = null, IResourceVmFactory resourceVmFactory = null)
    {
        ResourceModel = resourceModel;
        _systemLogger = systemLogger;
        _resourceVmFactory = resourceVmFactory;
        _displayCategory = ResourceHelper.GetDisplayCategory(resourceModel);
    }

    public ResourceModel ResourceModel { get; }

    public Guid Id => ResourceModel?.Id ?? Guid.Empty;

    public string Name => ResourceModel?.Name;

    public ResourceType ResourceType => ResourceModel?.ResourceType ?? default;

    private string _displayCategory;
    public string DisplayCategory
    {
        get => _displayCategory;
        set => SetProperty(ref _displayCategory, value);
    }

    /// <summary>
    /// The tile of the resource, from the view model cache when there is one.
    /// </summary>
    public ResourceVm ResourceVm => _resourceVm ??= _resourceVmFactory?.GetCachedVm<ResourceVm>(ResourceModel, _systemLogger)
                                                   ?? ResourceModel.GetResourceVm(_systemLogger, false);

    public ResourceTreeGroupItem Parent { get; set; }

    /// <summary>
    /// Whether the resource's Visible setting hides it.
    /// </summary>
    public bool IsAffectedByVisibility { get; set; } = true;

    public List<ICollectionObject> Items => null;

    public bool IsMarked { get; set; } = true;

    public bool IsFiltered => !IsMarked;

    private bool _isVisible = true;
    /// <summary>
    /// Hidden resources (not Visible in the configuration) stay out of the tree.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible && (!IsAffectedByVisibility || (ResourceModel?.Visible ?? true));
        set => SetProperty(ref _isVisible, value);
    }

    public int Depth { get; set; }

    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (SetProperty(ref _isSelected, value))
            {
                OnSelectionChange();
                if (value && SelectedItemCommand?.CanExecute(this) == true)
                {
                    SelectedItemCommand.Execute(this);
                }
            }
        }
    }

    public ICommand SelectedItemCommand { get; set; }

    public void CreateView()
    {
    }

    /// <summary>
    /// A resource is marked when its name contains the filter text (case ignored); a blank text
    /// marks every resource.
    /// </summary>
    public void Mark(string filterText)
    {
        IsMarked = string.IsNullOrWhiteSpace(filterText)
                   || (Name?.Contains(filterText.Trim(), StringComparison.OrdinalIgnoreCase) ?? false);
    }

    protected virtual void OnSelectionChange()
    {
    }

    public override void Dispose()
    {
        base.Dispose();
        Parent = null;
    }

    public void Dispose(bool disposeItems) => Dispose();
}
