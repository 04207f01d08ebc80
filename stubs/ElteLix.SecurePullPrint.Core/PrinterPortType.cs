// Stand-in for ElteLix.SecurePullPrint.Core.PrinterPortType (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>How a secure queue is wired: spooler port monitor, V4 driver on NUL:, IPP PDF driver or local IPP server.</summary>
    public enum PrinterPortType
    {
        LocalSpl,
        V4,
        IppPdf,
        Ipp
    }
}
