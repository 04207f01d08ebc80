// Stand-in for the maker's IPP library: a boolean value.
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Boolean : IppAttributeValue
    {
        public Boolean(bool value) : base(IppAttributeTag.Boolean)
        {
            Value = value;
        }

        public bool Value { get; }

        public override string ToString() => Value ? "true" : "false";
    }
}
