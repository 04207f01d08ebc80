// Stand-in for ElteLix.SecurePullPrint.Interfaces' identity store (maker's library, not in the repository): keeps
// the users' identities in one file under the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Interfaces
{
    public class UserIdentityManager : IUserIdentityManager
    {
        private readonly object _lock = new object();
        private readonly string _file;

        public UserIdentityManager(string file = null)
        {
            _file = file ?? Path.Combine(Path.GetTempPath(), "SecurePullPrint.Identities.json");
        }

        public event EventHandler<IdentityAddedEventArgs> IdentityAdded;
        public event EventHandler<IdentityRemovedEventArgs> IdentityRemoved;
        public event EventHandler<IdentityValidatingEventArgs> IdentityValidating;

        /// <summary>The stored info; a stored refresh token is validated first and dropped when it is revoked.</summary>
        public UserInfo GetUserInfo(IUser user)
        {
            var info = Read(user);
            if (string.IsNullOrEmpty(info?.RefreshToken) || IdentityValidating == null)
            {
                return info;
            }

            var args = new IdentityValidatingEventArgs(user, info.RefreshToken);
            IdentityValidating(this, args);
            if (args.Revoked)
            {
                Remove(user);
                return null;
            }
            if (args.RefreshToken != info.RefreshToken)
            {
                info.RefreshToken = args.RefreshToken;
                Write(user, info);
            }
            return info;
        }

        public void SetUserInfo(IUser user, UserInfo info)
        {
            var existed = Read(user) != null;
            Write(user, info);
            if (!existed && info != null)
            {
                IdentityAdded?.Invoke(this, new IdentityAddedEventArgs(user));
            }
        }

        /// <summary>A null token removes the user's identity.</summary>
        public void SetRefreshToken(IUser user, string refreshToken)
        {
            var info = Read(user);
            if (refreshToken == null)
            {
                if (info != null) Remove(user);
                return;
            }
            SetUserInfo(user, new UserInfo { Id = info?.Id, Email = info?.Email, HasPin = info?.HasPin ?? false, RefreshToken = refreshToken });
        }

        private void Remove(IUser user)
        {
            Write(user, null);
            IdentityRemoved?.Invoke(this, new IdentityRemovedEventArgs(user));
        }

        private static string KeyFor(IUser user) => $"{user.Domain}\\{user.Name}".ToLowerInvariant();

        private UserInfo Read(IUser user)
        {
            lock (_lock)
            {
                return Load().TryGetValue(KeyFor(user), out var info) ? info : null;
            }
        }

        private void Write(IUser user, UserInfo info)
        {
            lock (_lock)
            {
                var all = Load();
                if (info == null) all.Remove(KeyFor(user)); else all[KeyFor(user)] = info;
                File.WriteAllText(_file, JsonConvert.SerializeObject(all));
            }
        }

        private Dictionary<string, UserInfo> Load() =>
            File.Exists(_file) ? JsonConvert.DeserializeObject<Dictionary<string, UserInfo>>(File.ReadAllText(_file)) ?? new Dictionary<string, UserInfo>() : new Dictionary<string, UserInfo>();
    }
}
