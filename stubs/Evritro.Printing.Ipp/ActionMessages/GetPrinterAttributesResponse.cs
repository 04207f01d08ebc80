// Stand-in for the maker's IPP library: the printer attributes of a Get-Printer-Attributes response.
using Evritro.Printing.Ipp.Attribute;

namespace Evritro.Printing.Ipp.ActionMessages
{
    public class GetPrinterAttributesResponse
    {
        public IppAttributeCollection Attributes { get; set; }
    }
}
