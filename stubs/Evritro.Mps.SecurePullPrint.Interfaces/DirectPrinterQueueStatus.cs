// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DirectPrinterQueueStatus (maker's library, not in the repository).
namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>State of a direct-print queue on this machine.</summary>
    public enum DirectPrinterQueueStatus
    {
        Unknown,
        Active
    }
}
