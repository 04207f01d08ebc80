// Stand-in for ElteLix.SecurePullPrint.Interfaces.IdentityValidatingEventArgs (maker's library, not in the repository).
using System;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Interfaces
{
    /// <summary>Raised before a stored refresh token is used; handlers may replace it or mark it revoked.</summary>
    public class IdentityValidatingEventArgs : EventArgs
    {
        public IdentityValidatingEventArgs(IUser user, string refreshToken)
        {
            User = user;
            RefreshToken = refreshToken;
        }

        public IUser User { get; }
        public string RefreshToken { get; set; }
        public bool Revoked { get; set; }
    }
}
