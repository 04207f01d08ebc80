// Stand-in for the maker's IPP library: an enum value.
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Enum : Integer
    {
        public Enum(int value) : base(IppAttributeTag.Enum, value)
        {
        }
    }
}
