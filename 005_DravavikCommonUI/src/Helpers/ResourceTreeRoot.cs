using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// The top of a resource tree: the view over its top-level nodes that the tree control shows, the
/// filter, and the selection (single unless IsMultiSelect).
/// </summary>
public class ResourceTreeRoot : LocaleVm
{
    private List<ICollectionObject> _items = new List<ICollectionObject>();
    private List<ICollectionObject> _leaves = new List<ICollectionObject>();
    private bool _changingSelection;

    public bool IsMultiSelect { get; set; }

    private ICollectionView _itemsView;
    /// <summary>
    /// The marked, visible top-level nodes.
    /// </summary>
    public ICollectionView ItemsView
    {
        get => _itemsView;
        private set => SetProperty(ref _itemsView, value);
    }

    /// <summary>
    /// Every node of <paramref name="items"/>, parents before their children (Item1), and the
    /// resources among them (Item2).
    /// </summary>
    public static Tuple<List<ICollectionObject>, List<ICollectionObject>> MaterializeCollectionView(List<ICollectionObject> items)
    {
        var nodes = new List<ICollectionObject>();
        var leaves = new List<ICollectionObject>();
        void Walk(IEnumerable<ICollectionObject> level)
        {
            foreach (var node in level ?? Enumerable.Empty<ICollectionObject>())
            {
                nodes.Add(node);
                if (node.Items == null)
                {
                    leaves.Add(node);
                }
                else
                {
                    Walk(node.Items);
                }
            }
        }
        Walk(items);
        return Tuple.Create(nodes, leaves);
    }

    /// <summary>
    /// Shows <paramref name="items"/> as the tree's top level.
    /// </summary>
    public Task MaterializeViews(List<ICollectionObject> items, CancellationToken token = default)
    {
        _leaves.ForEach(v => v.PropertyChanged -= Leaf_PropertyChanged);
        _items = items ?? new List<ICollectionObject>();
        _leaves = MaterializeCollectionView(_items).Item2;
        _leaves.ForEach(v => v.PropertyChanged += Leaf_PropertyChanged);
        if (!token.IsCancellationRequested)
        {
            _items.ForEach(v => v.CreateView());
            ItemsView = new ListCollectionView(_items) { Filter = v => v is ICollectionObject c && c.IsMarked && c.IsVisible };
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the tree against <paramref name="filterText"/> (a blank text marks everything); with
    /// <paramref name="selectAll"/> every group holding a match is opened as well.
    /// </summary>
    public void MarkAndApply(string filterText = null, bool selectAll = false)
    {
        _items.ForEach(v => v.Mark(filterText));
        if (selectAll)
        {
            MaterializeCollectionView(_items).Item1.Where(v => v.Items != null && v.IsMarked).ToList().ForEach(v => v.IsExpanded = true);
        }
    }

    public void Refresh()
    {
        _items.OfType<ResourceTreeGroupItem>().ToList().ForEach(v => v.Refresh());
        ItemsView?.Refresh();
    }

    /// <summary>
    /// Clears the filter marks and the selection.
    /// </summary>
    public void Reset()
    {
        MarkAndApply(null);
        _leaves.ForEach(v => v.IsSelected = false);
    }

    public void SelectItems(List<Guid> ids)
    {
        if (ids == null) return;
        _changingSelection = true;
        _leaves.ForEach(v => v.IsSelected = ids.Contains(v.Id));
        _changingSelection = false;
    }

    /// <summary>
    /// Selects (or deselects) every resource of the tree.
    /// </summary>
    public void SelectItems(bool select)
    {
        _changingSelection = true;
        _leaves.ForEach(v => v.IsSelected = select);
        _changingSelection = false;
    }

    public List<Guid> GetSelectedItemList() => _leaves.Where(v => v.IsSelected).Select(v => v.Id).ToList();

    private void Leaf_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_changingSelection || IsMultiSelect || e.PropertyName != nameof(ICollectionObject.IsSelected) || sender is not ICollectionObject { IsSelected: true } selected)
        {
            return;
        }

        _changingSelection = true;
        _leaves.Where(v => v != selected && v.IsSelected).ToList().ForEach(v => v.IsSelected = false);
        _changingSelection = false;
    }

    public override void Dispose()
    {
        _leaves.ForEach(v => v.PropertyChanged -= Leaf_PropertyChanged);
        base.Dispose();
    }
}
