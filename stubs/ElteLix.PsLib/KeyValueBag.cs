// Stand-in for PsLib's KeyValueBag: named values, keys compared without case.
using System;
using System.Collections.Generic;

namespace ElteLix.PsLib
{
    public class KeyValueBag : IKeyValueBag
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string key] => values.TryGetValue(key, out var value) ? value : null;

        public IEnumerable<string> Keys => values.Keys;

        public void Set(string key, object value)
        {
            values[key] = value;
        }
    }
}
