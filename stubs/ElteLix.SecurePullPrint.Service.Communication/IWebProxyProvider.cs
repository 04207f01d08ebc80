// Stand-in for ElteLix.SecurePullPrint.Service.Communication.IWebProxyProvider (maker's library, not in the repository).
using System.Net;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    public interface IWebProxyProvider
    {
        /// <summary>The proxy to use, or null for a direct connection.</summary>
        IWebProxy GetProxy();
    }
}
