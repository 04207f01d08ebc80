// Stand-in for the maker's IPP library: an IPP response.
using System;
using Evritro.Printing.Ipp.Attribute;

namespace Evritro.Printing.Ipp.Message
{
    public class IppResponseMessage
    {
        public Version Version { get; set; } = Constants.IppDefaultVersion;
        public IppStatusCode StatusCode { get; set; }
        public int RequestId { get; set; }
        public IppAttributeCollection Attributes { get; set; } = new IppAttributeCollection();

        public bool IsSuccessStatusCode => (short)StatusCode < 0x0100;
    }
}
