// Stand-in for PsLib's sequence extensions.
using System.Collections.Generic;

namespace ElteLix.PsLib
{
    public static class EnumerableExtensions
    {
        /// <summary>A new list of <paramref name="head"/> followed by the sequence.</summary>
        public static List<T> Cons<T>(this IEnumerable<T> tail, T head)
        {
            var list = new List<T> { head };
            if (tail != null)
                list.AddRange(tail);
            return list;
        }

        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>A hash of the strings in order that stays the same across processes (FNV-1a).</summary>
        public static int GenerateHashCode(this IEnumerable<string> values)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var value in values)
                    foreach (var c in (value ?? string.Empty) + "\0")
                        hash = (hash ^ c) * 16777619;
                return hash;
            }
        }
    }
}
