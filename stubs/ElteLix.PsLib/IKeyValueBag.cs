// Stand-in for PsLib's IKeyValueBag: named values handed between the agent's libraries.
using System.Collections.Generic;

namespace ElteLix.PsLib
{
    public interface IKeyValueBag
    {
        /// <summary>The value of the key, or null when the bag does not hold it.</summary>
        object this[string key] { get; }

        IEnumerable<string> Keys { get; }

        void Set(string key, object value);
    }
}
