/*
 * Items must expose a settable IsMarked flag; the visitor presents them through an ICollectionView
 * that can be replaced from a list, sorted, and marked and applied asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Dravavik.Common.UI.Contracts;

public interface ISupportLazyLoading
{
    bool IsMarked { get; set; }
}

public interface ICollectionViewVisitor<T>: IDisposable where T: ISupportLazyLoading
{
    ICollectionView CollectionView { get; }
    Task MarkAndApply();
    void UpdateCollection(List<T> list);
    void ApplySorting(string sortBy, ListSortDirection? direction = null);
}
