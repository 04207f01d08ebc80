using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace FendeNor.Library.Helpers.Extensions
{
    public static class EnumHelper<T> where T : struct, Enum
    {
        /// <summary>
        /// The member whose name or [Display(Name)] matches, ignoring case, hyphens and underscores
        /// ("name-without-language" is NameWithoutLanguage); default(T) when none does.
        /// </summary>
        public static T GetValueFromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return default;

            var wanted = Normalize(name);
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (Normalize(field.Name) == wanted || Normalize(field.GetCustomAttribute<DisplayAttribute>()?.GetName()) == wanted)
                    return (T)field.GetValue(null);
            }
            return default;
        }

        private static string Normalize(string name) =>
            name == null ? null : new string(name.Trim().Where(c => c != '-' && c != '_').ToArray()).ToLowerInvariant();
    }
}
