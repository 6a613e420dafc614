using System.Collections.ObjectModel;

namespace Dravavik.Search.Helpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items in order, each raising its own change notice.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// The items from index start to index end, both included; an empty array when start is past
        /// end.
        /// </summary>
        public static T[] RangeSubset<T>(this T[] array, int start, int end)
        {
            return start > end ? [] : array[start..(end + 1)];
        }
    }
}
