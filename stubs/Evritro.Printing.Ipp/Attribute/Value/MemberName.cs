// Stand-in for the maker's IPP library: one member of a collection with its values.
using System.Collections.Generic;
using System.Linq;

namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class MemberName
    {
        public MemberName(IppAttributeTag groupTag, string name, params IppAttributeValue[] values)
        {
            GroupTag = groupTag;
            Name = name;
            Values = values.Where(v => v != null).ToList();
        }

        public MemberName(IppAttributeTag groupTag, string name, Collection value)
            : this(groupTag, name, value.Values.ToArray())
        {
        }

        public IppAttributeTag GroupTag { get; }
        public string Name { get; }
        public IList<IppAttributeValue> Values { get; }

        public override string ToString() => $"{Name}={string.Join(",", Values)}";
    }
}
