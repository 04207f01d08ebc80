// Stand-in for ElteLix.SecurePullPrint.Service.Communication.WebProxyProvider (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>The configured proxy address and credentials; the cloud link that would use them is not stood in.</summary>
    public class WebProxyProvider : IWebProxyProvider
    {
        public WebProxyProvider(string proxyUrl, string userName, string password, bool bypass)
        {
        }
    }
}
