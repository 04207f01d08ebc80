// Stand-in for the maker's IPP library: a collection value (begCollection ... endCollection).
using System.Collections.Generic;
using System.Linq;

namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class CollectionValue : IppAttributeValue
    {
        public CollectionValue(IEnumerable<MemberName> members) : base(IppAttributeTag.BegCollection)
        {
            Members = members.Where(m => m != null).ToList();
        }

        public IList<MemberName> Members { get; }

        public override string ToString() => "{" + string.Join(" ", Members) + "}";
    }
}
