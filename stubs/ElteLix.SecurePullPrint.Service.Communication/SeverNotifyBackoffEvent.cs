// Stand-in for ElteLix.SecurePullPrint.Service.Communication.SeverNotifyBackoffEvent (maker's library, not in the repository).
using System;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    public class SeverNotifyBackoffEvent : ISeverNotifyBackoffEvent
    {
        private DateTime _backoffUntil = DateTime.MinValue;

        public void Signal(int backoffSeconds) => _backoffUntil = DateTime.UtcNow.AddSeconds(backoffSeconds);

        public bool IsBackingOff => DateTime.UtcNow < _backoffUntil;
    }
}
