// Stand-in for the maker's IPP library: an IPP request (header, attributes, optional document data).
using System;
using System.IO;
using Evritro.Printing.Ipp.Attribute;

namespace Evritro.Printing.Ipp.Message
{
    public class IppRequestMessage
    {
        public Version Version { get; set; } = Constants.IppDefaultVersion;
        public IppOperation OperationId { get; set; }
        public int RequestId { get; set; } = 1;
        public IppAttributeCollection Attributes { get; set; } = new IppAttributeCollection();
        /// <summary>Document data sent after the attributes, or null.</summary>
        public Stream Document { get; set; }
    }
}
