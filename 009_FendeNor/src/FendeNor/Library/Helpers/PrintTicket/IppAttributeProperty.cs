/*
 * Immutable holder for one custom IPP attribute read from a print ticket: its group tag,
 * value-type tag, name and value as an unparsed string.
 */
using Evritro.Printing.Ipp;

namespace FendeNor.Library.Helpers.PrintTicket
{
    public class IppAttributeProperty
    {
        public IppAttributeProperty(IppAttributeTag group, IppAttributeTag type, string name, string value)
        {
            IppGroup = group;
            IppType = type;
            IppName = name;
            IppValue = value;
        }

        public IppAttributeTag IppGroup { get; }

        public IppAttributeTag IppType { get; }

        public string IppName { get; }

        public string IppValue { get; }
    }
}
