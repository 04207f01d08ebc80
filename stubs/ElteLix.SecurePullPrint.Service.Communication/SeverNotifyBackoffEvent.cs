// Stand-in for ElteLix.SecurePullPrint.Service.Communication.SeverNotifyBackoffEvent (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>The server's back-off notice would come over the cloud link, which is not stood in: no notice, no back-off.</summary>
    public class SeverNotifyBackoffEvent : ISeverNotifyBackoffEvent
    {
        public bool IsBackingOff => false;
    }
}
