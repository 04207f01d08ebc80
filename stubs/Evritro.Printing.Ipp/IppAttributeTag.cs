// Stand-in for the maker's IPP library: delimiter (group) and value tags of RFC 8010 section 3.5.
namespace Evritro.Printing.Ipp
{
    public enum IppAttributeTag : byte
    {
        Operation = 0x01,
        Job = 0x02,
        /// <summary>Job template attributes travel in the job attributes group.</summary>
        JobTemplate = 0x02,
        EndOfAttributes = 0x03,
        Printer = 0x04,
        Unsupported = 0x05,
        Document = 0x09,
        UnsupportedValue = 0x10,
        Unknown = 0x12,
        NoValue = 0x13,
        Integer = 0x21,
        Boolean = 0x22,
        Enum = 0x23,
        OctetString = 0x30,
        DateTime = 0x31,
        Resolution = 0x32,
        RangeOfInteger = 0x33,
        BegCollection = 0x34,
        TextWithLanguage = 0x35,
        NameWithLanguage = 0x36,
        EndCollection = 0x37,
        TextWithoutLanguage = 0x41,
        NameWithoutLanguage = 0x42,
        Keyword = 0x44,
        Uri = 0x45,
        UriScheme = 0x46,
        Charset = 0x47,
        NaturalLanguage = 0x48,
        MimeMediaType = 0x49,
        MemberAttrName = 0x4A
    }
}
