using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// A group of a resource tree (a resource group of the configuration, or a category). It shows
/// its marked children; it is marked when any child is.
/// </summary>
public class ResourceTreeGroupItem : LocaleVm, ICollectionObject
{
    /// <summary>
    /// The group's name: its category or resource group name.
    /// </summary>
    public string Type { get; set; }

    public ResourceGroupModel ResourceGroupModel { get; set; }

    public ResourceModel ResourceModel { get; set; }

    public Guid Id => ResourceGroupModel?.Id ?? Guid.Empty;

    public string Name => Type;

    public string DisplayCategory => Type;

    public ResourceType ResourceType => ResourceType.ResourceGroup;

    public List<ICollectionObject> Items { get; set; } = new List<ICollectionObject>();

    /// <summary>
    /// The marked children, which the tree shows; built by CreateView.
    /// </summary>
    public ICollectionView ItemsView { get; private set; }

    /// <summary>A group that stands for no configured resource group (for example UNGROUPED).</summary>
    public bool IsArtificialGroup { get; set; }

    public bool AllowDrag { get; set; }

    /// <summary>
    /// When true, the group is shown only while one of its children is visible.
    /// </summary>
    public bool IsAffectedByVisibility { get; set; } = true;

    public ICommand RemoveResourceCommand { get; set; }

    public bool IsMarked { get; set; } = true;

    public bool IsFiltered => !IsMarked;

    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible && (!IsAffectedByVisibility || Items == null || Items.Count == 0 || Items.Any(v => v.IsVisible));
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
        set => SetProperty(ref _isSelected, value);
    }

    public ICommand SelectedItemCommand { get; set; }

    /// <summary>
    /// Makes this group the parent of its children, one level deeper, down the whole subtree.
    /// </summary>
    public void MapChildren()
    {
        Items?.ForEach(v =>
        {
            v.Depth = Depth + 1;
            switch (v)
            {
                case ResourceTreeItem item:
                    item.Parent = this;
                    break;
                case ResourceTreeGroupItem group:
                    group.MapChildren();
                    break;
            }
        });
    }

    public void CreateView()
    {
        Items?.ForEach(v => v.CreateView());
        ItemsView = new ListCollectionView(Items ?? new List<ICollectionObject>())
        {
            Filter = v => v is ICollectionObject c && c.IsMarked && c.IsVisible
        };
        RaisePropertyChanged(nameof(ItemsView));
    }

    /// <summary>
    /// Orders the children by one of their properties.
    /// </summary>
    public void SortBy(string propertyName)
    {
        var property = typeof(ICollectionObject).GetProperty(propertyName);
        if (property == null || Items == null) return;
        Items = Items.OrderBy(v => property.GetValue(v) as string, StringComparer.OrdinalIgnoreCase).ToList();
        CreateView();
    }

    public void Mark(string filterText)
    {
        Items?.ForEach(v => v.Mark(filterText));
        IsMarked = Items?.Any(v => v.IsMarked && v.IsVisible) ?? false;
    }

    public void Refresh()
    {
        Items?.OfType<ResourceTreeGroupItem>().ToList().ForEach(v => v.Refresh());
        ItemsView?.Refresh();
    }

    public override void Dispose() => Dispose(true);

    /// <summary>
    /// With <paramref name="disposeItems"/> false the children, taken over by another tree, stay alive.
    /// </summary>
    public void Dispose(bool disposeItems)
    {
        base.Dispose();
        if (disposeItems)
        {
            Items?.ForEach(v => v.Dispose());
        }
    }
}
