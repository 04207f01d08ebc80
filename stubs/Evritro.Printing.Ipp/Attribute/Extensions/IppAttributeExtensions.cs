// Stand-in for the maker's IPP library: lookups and copies over attribute collections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritro.Printing.Ipp.Attribute.Extensions
{
    public static class IppAttributeExtensions
    {
        /// <summary>
        /// The first attribute with this name, group and value tag, or null.
        /// </summary>
        public static IppAttribute FindAttribute(this IEnumerable<IppAttribute> attributes, string name, IppAttributeTag groupTag, IppAttributeTag valueTag)
        {
            return attributes.FirstOrDefault(a => a.Name == name && a.GroupTag == groupTag && a.ValueTag == valueTag);
        }

        public static T GetValueAt<T>(this IppAttribute attribute, int index) where T : IppAttributeValue
        {
            return attribute.Values[index] as T;
        }

        public static IppAttribute SetGroupTag(this IppAttribute attribute, IppAttributeTag groupTag)
        {
            attribute.GroupTag = groupTag;
            return attribute;
        }

        /// <summary>
        /// Copies (clones) the source attributes into the collection and returns it. With include set,
        /// only attributes named in include or extra are copied; a group tag other than the default
        /// keeps only that group. The action adds each copy (default: Add).
        /// </summary>
        public static IppAttributeCollection CopyAttributesFrom(this IppAttributeCollection collection, IEnumerable<IppAttribute> source,
            string[] include = null, string[] extra = null, IppAttributeTag groupTag = default, Action<IppAttributeCollection, IppAttribute> action = null)
        {
            if (source == null)
                return collection;

            var names = include == null ? null : new HashSet<string>(include.Concat(extra ?? Array.Empty<string>()));
            foreach (var attribute in source)
            {
                if (names != null && !names.Contains(attribute.Name))
                    continue;
                if (groupTag != default && attribute.GroupTag != groupTag)
                    continue;

                var copy = attribute.Clone();
                if (action == null)
                    collection.Add(copy);
                else
                    action(collection, copy);
            }
            return collection;
        }
    }
}
