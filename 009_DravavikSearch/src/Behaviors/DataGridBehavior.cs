/*
 * Replaces a DataGrid's column sort with a comparer supplied through a bindable property. On
 * Sorting, the comparer is asked whether it claims the column's SortMemberPath. If it does, the
 * column's direction is flipped, the comparer is told the new direction, and it is installed as
 * CustomSort on the grid's default ListCollectionView. Columns it does not claim are left to the
 * grid's own sorting.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using Dravavik.Search.Contracts;

namespace Dravavik.Search.Behaviors
{
    public class DataGridBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Defaults to null, but the Sorting handler calls it without a check, so it must be set
        /// before the user first sorts.
        /// </summary>
        public static readonly DependencyProperty DataGridColumnComparerProperty = DependencyProperty.Register(nameof(DataGridColumnComparer), typeof(DataGridColumnComparer), typeof(DataGridBehavior), new PropertyMetadata(null));
        public DataGridColumnComparer DataGridColumnComparer
        {
            get => (DataGridColumnComparer)GetValue(DataGridColumnComparerProperty);
            set => SetValue(DataGridColumnComparerProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Sorting += AssociatedObject_Sorting;
        }

        private void AssociatedObject_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (!DataGridColumnComparer.CanApplyCustomLogic(e.Column.SortMemberPath))
            {
                return;
            }

            // CustomSort exists only on ListCollectionView, which is the default view WPF creates
            // for IList sources.
            var view = CollectionViewSource.GetDefaultView(AssociatedObject.ItemsSource) as ListCollectionView;

            if (e.Column != null && e.Column.CanUserSort)
            {
                // A column that is Ascending becomes Descending (SetDirection(false)). Any other
                // state becomes Ascending, including a never-sorted column whose SortDirection is
                // null, so the first click sorts ascending.
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    DataGridColumnComparer.SetDirection(false);
                    view.CustomSort = DataGridColumnComparer;
                    e.Column.SortDirection = ListSortDirection.Descending;
                }
                else
                {
                    DataGridColumnComparer.SetDirection(true);
                    view.CustomSort = DataGridColumnComparer;
                    e.Column.SortDirection = ListSortDirection.Ascending;
                }
                // Marking the event handled keeps the DataGrid from adding its own
                // SortDescriptions on top of the custom comparer.
                e.Handled = true;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Sorting -= AssociatedObject_Sorting;
        }
    }
}
