/*
 * A string-keyed bag of arbitrary objects backed by a Dictionary with the default case-sensitive
 * comparer, which PrintAgentInterop hands out for passing settings.
 */
using System.Collections.Generic;

namespace ElteLix.PrintAgent.Interop
{
    class KeyValueBag : IKeyValueBag
    {
        private Dictionary<string, object> dictionary = new Dictionary<string, object>();

        /// <summary>
        /// Property indexer
        /// </summary>
        public object this[string propertyName]
        {
            // The indexer throws KeyNotFoundException for an absent key, whereas GetValue and
            // GetValueAsString return null.
            get { return dictionary[propertyName]; }
            set { dictionary[propertyName] = value; }
        }

        /// <summary>
        /// GetKeys
        /// </summary>
        public string[] GetKeys()
        {
            // The keys are copied into a new array in the dictionary's enumeration order, so
            // callers cannot change the bag through it.
            string[] keys = new string[dictionary.Count];

            int i = 0;

            foreach (string s in dictionary.Keys)
            {
                keys[i] = s;
                i++;
            }

            return keys;
        }

        public bool ContainsKey(string key)
        {
            return dictionary.ContainsKey(key);
        }

        public object GetValue(string key)
        {
            object v = null;

            dictionary.TryGetValue(key, out v);

            return v;
        }

        public string GetValueAsString(string key)
        {
            object v = null;

            dictionary.TryGetValue(key, out v);

            // A missing key and a key stored with a null value both give null.
            if (null != v)
            {
                return v.ToString();
            }

            return null;
        }

        public void SetStringValue(string key, string value)
        {
            dictionary[key] = value;
        }
    }
}
