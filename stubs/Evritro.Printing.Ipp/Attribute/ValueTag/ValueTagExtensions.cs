// Stand-in for the maker's IPP library: classes of tags (RFC 8010 3.5).
namespace Evritro.Printing.Ipp.Attribute.ValueTag
{
    public static class ValueTagExtensions
    {
        /// <summary>Delimiter tags 0x00-0x0F start a group or end the attributes.</summary>
        public static bool IsDelimiter(this IppAttributeTag tag) => (byte)tag < 0x10;
    }
}
