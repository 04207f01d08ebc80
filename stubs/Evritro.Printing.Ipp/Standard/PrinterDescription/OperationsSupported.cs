// Stand-in for the maker's IPP library: "operations-supported".
namespace Evritro.Printing.Ipp.Standard.PrinterDescription
{
    public class OperationsSupported
    {
        public OperationsSupported(IppOperation[] supported)
        {
            Supported = supported;
        }

        public IppOperation[] Supported { get; }
    }
}
