namespace Dravavik.Search.Helpers
{
    public static class CollectionExtensions
    {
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
