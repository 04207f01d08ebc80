// Stand-in for the maker's IPP library: a value carried as text (name, text, uri, charset, language, mime type, ...).
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Text : IppAttributeValue
    {
        public Text(IppAttributeTag tag, string value) : base(tag)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }
}
