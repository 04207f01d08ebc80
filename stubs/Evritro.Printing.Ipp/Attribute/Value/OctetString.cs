// Stand-in for the maker's IPP library: a value kept as its encoded bytes (octetString, dateTime, rangeOfInteger, out-of-band, ...).
using System;

namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class OctetString : IppAttributeValue
    {
        public OctetString(IppAttributeTag tag, byte[] value) : base(tag)
        {
            Value = value;
        }

        public byte[] Value { get; }

        public override string ToString() => Value.Length == 0 ? Tag.ToString() : Convert.ToHexString(Value);
    }
}
