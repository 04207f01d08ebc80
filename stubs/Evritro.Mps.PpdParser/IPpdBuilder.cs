// Stand-in for Evritro.Mps.PpdParser.IPpdBuilder (maker's library, not in the repository).
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace Evritro.Mps.PpdParser
{
    public interface IPpdBuilder
    {
        /// <summary>A PPD describing the printer; the second argument is the printer's IPP attributes when known.</summary>
        PpdFile GetPpdFor(DirectPrinter printer, object printerAttributes);
    }
}
