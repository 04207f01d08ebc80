// Stand-in for the maker's IPP library: a collection attribute; members that are null are left out.
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Collection : IppAttribute
    {
        public Collection(IppAttributeTag groupTag, string name, params MemberName[] members)
            : base(groupTag, IppAttributeTag.BegCollection, name, new CollectionValue(members))
        {
        }
    }
}
