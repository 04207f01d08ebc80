// Stand-in for the maker's IPP library: "printer-uri-supported".
using System;

namespace Evritro.Printing.Ipp.Standard.PrinterDescription
{
    public class PrinterUriSupported
    {
        public PrinterUriSupported(Uri[] supported)
        {
            Supported = supported;
        }

        public Uri[] Supported { get; }

        public override string ToString() => string.Join(",", (object[])Supported);
    }
}
