using System.IO;
using Microsoft.Extensions.Logging;

namespace FendeNor.Library.Helpers.PrintTicket
{
    /// <summary>
    /// A ticket read both ways: the custom IPP features through the XML (base classes) and the
    /// standard features through System.Printing, built from the same bytes on first use.
    /// </summary>
    public class WholePrintTicket : NewFeaturesPrintTicket
    {
        private readonly byte[] _xml;
        private System.Printing.PrintTicket _commonFeatures;

        public WholePrintTicket(byte[] xml, ILogger logger) : base(xml, logger)
        {
            _xml = xml;
        }

        public System.Printing.PrintTicket CommonFeatures => _commonFeatures ??= new System.Printing.PrintTicket(new MemoryStream(_xml, false));

        /// <summary>
        /// A copy the caller may change without touching this ticket.
        /// </summary>
        public System.Printing.PrintTicket CloneCommonFeatures() => CommonFeatures.Clone();
    }
}
