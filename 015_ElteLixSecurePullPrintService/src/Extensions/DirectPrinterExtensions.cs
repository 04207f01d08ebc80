using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service.Extensions
{
    public static class DirectPrinterExtensions
    {
        /// <summary>
        /// Where the queue prints: an adaptive queue to its own local port ("mps_localport_{QueueId}"), every
        /// other queue to a TCP/IP port for the printer's address.
        /// </summary>
        public static PortSpec GetPortSpec(this DirectPrinter printer)
        {
            return printer.QueueType == DirectPrinterQueueType.Network_ADAPTIVE
                ? new PortSpec($"mps_localport_{printer.QueueId}", true)
                : new PortSpec(printer.PrinterAddress, false);
        }
    }
}
