// Stand-in for ElteLix.SecurePullPrint.Core.MemoryCache (maker's library, not in the repository).
using System;
using System.Collections.Concurrent;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>A small in-memory cache whose entries expire after a given number of seconds.</summary>
    public class MemoryCache
    {
        private readonly ConcurrentDictionary<string, (DateTime Expires, object Value)> _entries =
            new ConcurrentDictionary<string, (DateTime, object)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the cached value of the key while it is fresh; otherwise calls the factory and keeps its result
        /// for the given number of seconds. An exception of the factory is passed on and nothing is cached.
        /// </summary>
        public T GetOrAddValue<T>(string key, Func<T> valueFactory, int expireInSeconds)
        {
            if (_entries.TryGetValue(key, out var entry) && entry.Expires > DateTime.UtcNow && entry.Value is T cached)
            {
                return cached;
            }

            var value = valueFactory();
            _entries[key] = (DateTime.UtcNow.AddSeconds(expireInSeconds), value);
            return value;
        }
    }
}
