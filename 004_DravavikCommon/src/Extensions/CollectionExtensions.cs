using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dravavik.Common.Extensions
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
    }
}
