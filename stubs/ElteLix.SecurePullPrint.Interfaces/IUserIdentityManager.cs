// Stand-in for ElteLix.SecurePullPrint.Interfaces.IUserIdentityManager (maker's library, not in the repository).
using System;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Interfaces
{
    /// <summary>Store of the users' identities (user info and refresh tokens).</summary>
    public interface IUserIdentityManager
    {
        event EventHandler<IdentityAddedEventArgs> IdentityAdded;
        event EventHandler<IdentityRemovedEventArgs> IdentityRemoved;
        event EventHandler<IdentityValidatingEventArgs> IdentityValidating;

        UserInfo GetUserInfo(IUser user);
        void SetUserInfo(IUser user, UserInfo info);
        void SetRefreshToken(IUser user, string refreshToken);
    }
}
