// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DirectPrinterQueueType (maker's library, not in the repository).
namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>How a direct-print queue reaches its printer.</summary>
    public enum DirectPrinterQueueType
    {
        RawQueue,
        Network_ADAPTIVE,
        Ipp_Direct
    }
}
