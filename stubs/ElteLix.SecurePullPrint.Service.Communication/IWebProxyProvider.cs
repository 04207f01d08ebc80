// Stand-in for ElteLix.SecurePullPrint.Service.Communication.IWebProxyProvider (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>The proxy the cloud link goes through; the link is not stood in, so nothing asks for it.</summary>
    public interface IWebProxyProvider
    {
    }
}
