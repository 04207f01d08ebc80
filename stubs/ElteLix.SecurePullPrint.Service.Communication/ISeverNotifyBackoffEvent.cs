// Stand-in for ElteLix.SecurePullPrint.Service.Communication.ISeverNotifyBackoffEvent (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>Tells the connector whether the server asked clients to back off for a while.</summary>
    public interface ISeverNotifyBackoffEvent
    {
        bool IsBackingOff { get; }
    }
}
