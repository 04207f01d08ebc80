// Stand-in for ElteLix.SecurePullPrint.Service.Communication.WebProxyProvider (maker's library, not in the repository).
using System.Net;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>A proxy from the configured address and credentials; none when bypassed or not configured.</summary>
    public class WebProxyProvider : IWebProxyProvider
    {
        private readonly IWebProxy _proxy;

        public WebProxyProvider(string proxyUrl, string userName, string password, bool bypass)
        {
            if (!bypass && !string.IsNullOrWhiteSpace(proxyUrl))
            {
                _proxy = new WebProxy(proxyUrl)
                {
                    Credentials = string.IsNullOrEmpty(userName) ? null : new NetworkCredential(userName, password)
                };
            }
        }

        public IWebProxy GetProxy() => _proxy;
    }
}
