using System;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service
{
    /// <summary>
    /// Builds users; without an explicit isLocal, a user of this machine's name or of the machine's local-user
    /// domain is local.
    /// </summary>
    public class UserFactory : IUserFactory
    {
        public static UserFactory Instance { get; } = new UserFactory();

        public static User UserFrom(string username, string domain) => Instance.UserFrom(username, domain, null);

        public User UserFrom(string username, string domain, bool? isLocal)
        {
            var local = isLocal ?? (string.IsNullOrEmpty(domain)
                                    || string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                                    || string.Equals(domain, UserExtensions.MachineGuidLocalUserDomain(), StringComparison.OrdinalIgnoreCase));
            return new User { Name = username, Domain = domain, IsLocal = local };
        }
    }
}
