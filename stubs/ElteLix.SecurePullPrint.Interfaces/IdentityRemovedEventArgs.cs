// Stand-in for ElteLix.SecurePullPrint.Interfaces.IdentityRemovedEventArgs (maker's library, not in the repository).
using System;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Interfaces
{
    public class IdentityRemovedEventArgs : EventArgs
    {
        public IdentityRemovedEventArgs(IUser user) { User = user; }
        public IUser User { get; }
    }
}
