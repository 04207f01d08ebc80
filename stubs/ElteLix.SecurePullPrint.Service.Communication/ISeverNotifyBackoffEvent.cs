// Stand-in for ElteLix.SecurePullPrint.Service.Communication.ISeverNotifyBackoffEvent (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>Tells the connector that the server asked clients to back off for a while.</summary>
    public interface ISeverNotifyBackoffEvent
    {
        void Signal(int backoffSeconds);
        bool IsBackingOff { get; }
    }
}
