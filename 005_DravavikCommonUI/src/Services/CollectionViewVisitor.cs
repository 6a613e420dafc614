/*
 * Keeps a WPF list view over a list whose items carry their own visibility flag: Mark sets each
 * item's IsMarked from the predicate, and the view's filter shows only marked items. The
 * constructor and UpdateCollection build the view and mark; MarkAndApply re-marks and refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Common.UI.Services;

/// <summary>
/// A filtered, sortable view over a list: MarkAndApply marks the items that pass the filter and
/// shows only those.
/// </summary>
public class CollectionViewVisitor<T> : ICollectionViewVisitor<T> where T : ISupportLazyLoading
{
    private readonly Func<T, bool> _isValid;
    private List<T> _items;

    public CollectionViewVisitor(List<T> items, Func<T, bool> isValid)
    {
        _isValid = isValid;
        _items = items ?? new List<T>();
        CollectionView = new ListCollectionView(_items) { Filter = v => ((T)v).IsMarked };
        Mark();
    }

    public ICollectionView CollectionView { get; private set; }

    public Task MarkAndApply()
    {
        Mark();
        CollectionView.Refresh();
        return Task.CompletedTask;
    }

    public void UpdateCollection(List<T> list)
    {
        // Sorts are copied before the view is replaced, so the new view keeps the old order.
        var sorts = CollectionView.SortDescriptions.ToList();
        _items = list ?? new List<T>();
        CollectionView = new ListCollectionView(_items) { Filter = v => ((T)v).IsMarked };
        sorts.ForEach(CollectionView.SortDescriptions.Add);
        Mark();
    }

    /// <summary>
    /// Sorts by one property; without a direction, sorting again by the same property reverses it.
    /// </summary>
    public void ApplySorting(string sortBy, ListSortDirection? direction = null)
    {
        // SortDescription is a struct, so no match yields a default with a null PropertyName and
        // the first sort is ascending; sorting Name three times gives ascending, descending,
        // ascending.
        var current = CollectionView.SortDescriptions.FirstOrDefault(v => v.PropertyName == sortBy);
        var newDirection = direction
                           ?? (current.PropertyName == sortBy && current.Direction == ListSortDirection.Ascending
                               ? ListSortDirection.Descending
                               : ListSortDirection.Ascending);
        // Deferring makes the clear and the add cause one refresh; any other sort property is
        // dropped.
        using (CollectionView.DeferRefresh())
        {
            CollectionView.SortDescriptions.Clear();
            CollectionView.SortDescriptions.Add(new SortDescription(sortBy, newDirection));
        }
    }

    public void Dispose()
    {
        CollectionView = null;
        _items = null;
    }

    /// <summary>
    /// A null predicate marks every item, so all items show.
    /// </summary>
    private void Mark() => _items.ForEach(v => v.IsMarked = _isValid?.Invoke(v) ?? true);
}
