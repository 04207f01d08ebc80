// Stand-in for the maker's IPP library: an integer value.
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Integer : IppAttributeValue
    {
        public Integer(int value) : this(IppAttributeTag.Integer, value)
        {
        }

        protected Integer(IppAttributeTag tag, int value) : base(tag)
        {
            Value = value;
        }

        public int Value { get; }

        public override string ToString() => Value.ToString();
    }
}
