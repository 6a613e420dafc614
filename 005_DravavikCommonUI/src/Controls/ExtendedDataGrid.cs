/*
 * A DataGrid that shows the sort of a ListCollectionView in its column headers. When ItemsSource
 * is set, the coercion step copies the view's sort descriptions. The change handler that runs
 * afterward sets the matching columns' sort directions from that copy.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dravavik.Common.UI.Extensions;

namespace Dravavik.Common.UI.Controls
{
    public class ExtendedDataGrid : DataGrid
    {
        private ScrollViewer _scrollViewer;

        static ExtendedDataGrid()
        {
            ItemsControl.ItemsSourceProperty.OverrideMetadata(
                typeof(ExtendedDataGrid), new FrameworkPropertyMetadata(null, OnCoerceItemsSourceProperty));
        }

        public event ScrollChangedEventHandler ScrollChanged;

        /// <summary>
        /// Returns baseValue unchanged, so it only observes the value. Distinct drops repeated
        /// descriptions that have the same property and direction. A source that is not a
        /// ListCollectionView leaves the stored array as it was.
        /// </summary>
        private static object OnCoerceItemsSourceProperty(DependencyObject d, object baseValue)
        {
            ExtendedDataGrid control = d as ExtendedDataGrid;
            var view = baseValue as ListCollectionView;

            var sortDescriptionCollection = view?.SortDescriptions;
            if (sortDescriptionCollection != null)
            { 
                control._sortDescriptions = sortDescriptionCollection.Distinct().ToArray();
            }

            return baseValue;
        }

        private SortDescription[] _sortDescriptions;

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (newValue is ListCollectionView)
            {
                if (_sortDescriptions != null)
                {
                    foreach (var sort in this._sortDescriptions)
                    {
                        // Columns are matched by SortMemberPath, and descriptions with no matching
                        // column are skipped.
                        var column = this.Columns.FirstOrDefault(v => v.SortMemberPath == sort.PropertyName);
                        if (column != null)
                        {
                            column.SortDirection = sort.Direction;
                        }
                    }
                }
            }
        }
    }
}
