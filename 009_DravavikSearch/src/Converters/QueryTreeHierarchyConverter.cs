/*
 * Groups the EventAlarmQueryVm items behind a collection view into entries of the form { Name,
 * Entitlements }, one per Category and ordered by category. It reads SourceCollection, so the
 * view's own filter and sort are not applied. Input that is not an ICollectionView, or any
 * exception, yields null.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Dravavik.Search.ViewModels;

namespace Dravavik.Search.Converters
{
    internal class QueryTreeHierarchyConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var cView = value as ICollectionView;
                if (cView == null)
                {
                    return null;
                }

                // Cast throws if any item is not an EventAlarmQueryVm, which the catch turns into
                // null. The result is a snapshot and does not follow later changes to the
                // collection.
                return cView.SourceCollection.Cast<EventAlarmQueryVm>().ToList()
                    .GroupBy(x => x.Category)
                    .OrderBy(m => m.Key)
                    .Select(g => new
                    {
                        Name = g.Key,
                        Entitlements = g
                    })
                    .ToList();

            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
