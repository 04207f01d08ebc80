namespace Evritro.Mps.JsonRpc
{
    using System;

    public class SessionRejectedEventArgs : EventArgs
    {
        public SessionRejectedEventArgs(SessionRejectionReason reason)
        {
            this.Reason = reason;
        }

        public SessionRejectionReason Reason { get; }
    }
}
