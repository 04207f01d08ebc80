// Stand-in for the maker's IPP library: enum name helpers.
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Evritro.Printing.Ipp
{
    public static partial class EnumExtensions
    {
        /// <summary>
        /// The [Display(Name)] of the member when it has one, else its name.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? name;
        }

        /// <summary>
        /// Finds the member whose IPP keyword ("staple-top-left") or display name matches, ignoring case.
        /// </summary>
        public static bool TryGetEnumFromName<T>(string name, out T value) where T : struct, Enum
        {
            value = default;
            if (string.IsNullOrWhiteSpace(name))
                return false;

            var wanted = Normalize(name);
            foreach (var candidate in Enum.GetValues<T>())
            {
                if (Normalize(candidate.ToString()) == wanted || Normalize(candidate.GetDisplayName()) == wanted)
                {
                    value = candidate;
                    return true;
                }
            }
            return false;
        }

        private static string Normalize(string name) =>
            new string(name.Trim().Where(c => c != '-' && c != '_').ToArray()).ToLowerInvariant();
    }
}
