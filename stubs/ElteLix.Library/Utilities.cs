// Stand-in for ElteLix.Library's Utilities: list helpers.
using System;
using System.Collections.Generic;

namespace ElteLix.Library
{
    public static class Utilities
    {
        /// <summary>The index of the first entry equal to <paramref name="value"/> ignoring case, or -1.</summary>
        public static int FindIndexCaseInsensitive(IList<string> list, string value)
        {
            for (int index = 0; index < list.Count; ++index)
            {
                if (string.Equals(list[index], value, StringComparison.OrdinalIgnoreCase))
                    return index;
            }
            return -1;
        }
    }
}
