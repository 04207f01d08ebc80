// Stand-in for ElteLix.SecurePullPrint.Service.Communication.ClientSiteService (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Service.Communication
{
    public class ClientSiteService : IClientSiteService
    {
    }
}
