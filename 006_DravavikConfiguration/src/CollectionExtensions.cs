namespace Dravavik.Configuration
{
    /// <summary>
    /// List-style helpers that the Configuration view models call on their collections; in the
    /// root namespace, so every view model of the module finds them.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }
    }
}
