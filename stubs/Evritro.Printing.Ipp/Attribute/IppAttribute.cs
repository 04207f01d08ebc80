// Stand-in for the maker's IPP library: a named attribute with its group, value tag and values.
using System;
using System.Collections.Generic;
using System.Linq;
using Evritro.Printing.Ipp.Attribute.Value;

namespace Evritro.Printing.Ipp.Attribute
{
    public class IppAttribute
    {
        public IppAttribute(IppAttributeTag groupTag, IppAttributeTag valueTag, string name, IEnumerable<IppAttributeValue> values)
        {
            GroupTag = groupTag;
            ValueTag = valueTag;
            Name = name;
            Values = values.Where(v => v != null).ToList();
        }

        public IppAttribute(IppAttributeTag groupTag, IppAttributeTag valueTag, string name, params IppAttributeValue[] values)
            : this(groupTag, valueTag, name, (IEnumerable<IppAttributeValue>)values)
        {
        }

        /// <summary>
        /// Text is converted to the value type of the tag where it parses (an enum also from its RFC 8011 name), else
        /// kept as text; text that is no integer or enum under those tags leaves the attribute without a value.
        /// </summary>
        public IppAttribute(IppAttributeTag groupTag, IppAttributeTag valueTag, string name, string value)
            : this(groupTag, valueTag, name, FromString(valueTag, value, name))
        {
        }

        public IppAttribute(IppAttributeTag groupTag, IppAttributeTag valueTag, string name, int value)
            : this(groupTag, valueTag, name, new[] { value })
        {
        }

        public IppAttribute(IppAttributeTag groupTag, IppAttributeTag valueTag, string name, int[] values)
            : this(groupTag, valueTag, name, values.Select(v => valueTag == IppAttributeTag.Enum ? (IppAttributeValue)new Value.Enum(v) : new Integer(v)))
        {
        }

        public IppAttributeTag GroupTag { get; set; }
        public IppAttributeTag ValueTag { get; }
        public string Name { get; }
        public IList<IppAttributeValue> Values { get; }

        public IppAttribute Clone() => new IppAttribute(GroupTag, ValueTag, Name, Values);

        public string ToString(string indent) => $"{indent}{Name} ({GroupTag}, {ValueTag}) = {string.Join(", ", Values)}";

        public override string ToString() => ToString("");

        /// <summary>RFC 8011 values of the enum names that callers give, hyphens left out.</summary>
        private static readonly Dictionary<string, Dictionary<string, int>> EnumValues = new(StringComparer.OrdinalIgnoreCase)
        {
            ["orientation-requested"] = new() { ["portrait"] = 3, ["landscape"] = 4, ["reverselandscape"] = 5, ["reverseportrait"] = 6 },
        };

        internal static IppAttributeValue FromString(IppAttributeTag valueTag, string value, string name)
        {
            switch (valueTag)
            {
                case IppAttributeTag.Keyword:
                    return new Keyword(value);
                case IppAttributeTag.Integer when int.TryParse(value, out var i):
                    return new Integer(i);
                case IppAttributeTag.Enum when int.TryParse(value, out var e):
                    return new Value.Enum(e);
                case IppAttributeTag.Enum when EnumValues.TryGetValue(name ?? "", out var names) &&
                                               names.TryGetValue((value ?? "").Replace("-", "").ToLowerInvariant(), out var named):
                    return new Value.Enum(named);
                case IppAttributeTag.Integer or IppAttributeTag.Enum:
                    return null;
                case IppAttributeTag.Boolean when bool.TryParse(value, out var b):
                    return new Value.Boolean(b);
                default:
                    return new Text(valueTag, value);
            }
        }
    }
}
