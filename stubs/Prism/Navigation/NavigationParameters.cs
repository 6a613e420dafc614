// Stand-in for Prism's navigation parameters (Prism is not served here), written from the project's callers.
using System.Collections;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>The value stored under the key, or null when there is none.</summary>
        object this[string key] { get; }

        void Add(string key, object value);

        /// <summary>The value stored under the key as T, or T's default when there is none.</summary>
        T GetValue<T>(string key);
    }

    /// <summary>Named values handed on to the navigation target.</summary>
    public class NavigationParameters : INavigationParameters
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public object this[string key] => _entries.TryGetValue(key, out var value) ? value : null;

        public void Add(string key, object value) => _entries.Add(key, value);

        public T GetValue<T>(string key) => _entries.TryGetValue(key, out var value) && value is T typed ? typed : default;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
