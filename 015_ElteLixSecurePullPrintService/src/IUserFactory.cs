/*
 * Defines a single contract for building a User from a username and domain.
 */
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service {
    public interface IUserFactory {
        User UserFrom(string username, string domain, bool? isLocal = null);
    }
}
