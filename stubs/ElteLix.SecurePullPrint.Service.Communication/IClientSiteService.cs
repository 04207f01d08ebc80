// Stand-in for ElteLix.SecurePullPrint.Service.Communication.IClientSiteService (maker's library, not in the
// repository). The repository's files only hand it to the cloud connector.
namespace ElteLix.SecurePullPrint.Service.Communication
{
    public interface IClientSiteService
    {
    }
}
