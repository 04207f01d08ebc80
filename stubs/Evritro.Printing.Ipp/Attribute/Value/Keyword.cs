// Stand-in for the maker's IPP library: a keyword value.
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Keyword : Text
    {
        public Keyword(string value) : base(IppAttributeTag.Keyword, value)
        {
        }
    }
}
