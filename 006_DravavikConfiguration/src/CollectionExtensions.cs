using System.Collections.ObjectModel;

namespace Dravavik.Configuration;

/// <summary>
/// List-style helpers that the Configuration view models call on their observable collections; in the
/// root namespace, so every view model of the module finds them.
/// </summary>
public static class CollectionExtensions
{
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items.ToList())
        {
            action(item);
        }
    }
}
