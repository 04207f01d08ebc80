// Stand-in for the maker's IPP library: one value of an attribute, with its own value tag.
namespace Evritro.Printing.Ipp.Attribute
{
    public abstract class IppAttributeValue
    {
        protected IppAttributeValue(IppAttributeTag tag)
        {
            Tag = tag;
        }

        public IppAttributeTag Tag { get; }
    }
}
