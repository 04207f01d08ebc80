// Stand-in for the maker's IPP library: the attributes of a message, in order.
using System.Collections.Generic;

namespace Evritro.Printing.Ipp.Attribute
{
    public class IppAttributeCollection : System.Collections.ObjectModel.Collection<IppAttribute>
    {
        public void Add(IEnumerable<IppAttribute> attributes)
        {
            foreach (var attribute in attributes)
                Add(attribute);
        }
    }
}
