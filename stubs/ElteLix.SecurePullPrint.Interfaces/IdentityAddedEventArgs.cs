// Stand-in for ElteLix.SecurePullPrint.Interfaces.IdentityAddedEventArgs (maker's library, not in the repository).
using System;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Interfaces
{
    public class IdentityAddedEventArgs : EventArgs
    {
        public IdentityAddedEventArgs(IUser user) { User = user; }
        public IUser User { get; }
    }
}
