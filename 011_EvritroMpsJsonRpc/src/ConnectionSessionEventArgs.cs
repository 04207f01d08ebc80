namespace Evritro.Mps.JsonRpc
{
    using System;

    public class ConnectionSessionEventArgs : EventArgs
    {
        public ConnectionSessionEventArgs(IConnectionSession session)
        {
            this.Session = session;
        }

        public IConnectionSession Session { get; }
    }
}
