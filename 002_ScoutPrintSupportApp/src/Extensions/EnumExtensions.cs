/*
 * Lists the declared members of an enum whose bits are all set in a value, and joins their names
 * with " | ".
 */
using System;
using System.Collections.Generic;

namespace ScoutPrintSupportApp.Extensions
{
    static class EnumExtensions
    {
        public static string DumpKnownFlags<T>(this T flags) where T : Enum => string.Join(" | ", flags.GetDefinedFlags());

        public static IEnumerable<T> GetDefinedFlags<T>(this T flags) where T : Enum
        {
            foreach (var enumValue in Enum.GetValues(typeof(T)))
            {
                // HasFlag is true for a zero-valued member, so such a member is always listed.
                if (enumValue is T value && flags.HasFlag(value))
                {
                    yield return value;
                }
            }
        }
    }
}
