/*
 * Mark sets each item's IsMarked from the filter, works out the page count, clamps the current
 * page, picks that page's items and reports both numbers. The view's filter only lets through the
 * picked items, so Refresh after Mark shows the new page.
 */
using System.ComponentModel;
using System.Windows.Data;
using Prism.Commands;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// A filtered view over a list that shows one page of the items that pass the filter at a
    /// time; pages count from 1, and every change of the page count or page is reported.
    /// </summary>
    public class PagedCollectionViewVisitor<T> where T : ISupportLazyLoading
    {
        private readonly Func<T, bool> _isValid;
        private readonly int _pageRowCount;
        private readonly Action<int, int> _onPageChanged;
        private List<T> _items;
        private List<T> _pageItems = new List<T>();

        public PagedCollectionViewVisitor(List<T> items, Func<T, bool> isValid, int pageRowCount, Action<int, int> onPageChanged)
        {
            _isValid = isValid;
            _pageRowCount = pageRowCount;
            _onPageChanged = onPageChanged;
            _items = items ?? new List<T>();
            CollectionView = CreateView();
            GotoPageCommand = new DelegateCommand<int?>(GotoPage);
            // Runs before any binding, so the first page and the page count are known from the
            // start.
            Mark();
        }

        public ICollectionView CollectionView { get; private set; }

        public DelegateCommand<int?> GotoPageCommand { get; }

        private int _currentPage = 1;

        public void UpdateCollection(List<T> list)
        {
            _items = list ?? new List<T>();
            // UpdateCollection replaces the view object, so bindings must read CollectionView
            // again; the current page is kept and clamped.
            CollectionView = CreateView();
            Mark();
        }

        public Task MarkAndApply()
        {
            Mark();
            CollectionView.Refresh();
            return Task.CompletedTask;
        }

        private void GotoPage(int? page)
        {
            if (page.HasValue)
            {
                _currentPage = page.Value;
                MarkAndApply();
            }
        }

        /// <summary>
        /// The filter reads _pageItems each time it runs, so a new page takes effect on Refresh
        /// without a new view.
        /// </summary>
        private ICollectionView CreateView() => new ListCollectionView(_items) { Filter = v => _pageItems.Contains((T)v) };

        private void Mark()
        {
            // A null filter marks every item.
            _items.ForEach(v => v.IsMarked = _isValid?.Invoke(v) ?? true);
            var marked = _items.Where(v => v.IsMarked).ToList();
            // pageRowCount must be positive. For example, 23 marked items at 10 per page give
            // (23+9)/10 = 3 pages, and no marked items still give 1 page.
            var totalPages = Math.Max(1, (marked.Count + _pageRowCount - 1) / _pageRowCount);
            // For example, GotoPage(5) with 3 pages lands on page 3, and page 0 lands on page 1.
            _currentPage = Math.Clamp(_currentPage, 1, totalPages);
            _pageItems = marked.Skip((_currentPage - 1) * _pageRowCount).Take(_pageRowCount).ToList();
            _onPageChanged?.Invoke(totalPages, _currentPage);
        }
    }
}
