// Stand-in for ElteLix.SecurePullPrint.Interfaces.EmailLoginResponse (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Interfaces
{
    public class EmailLoginResponse
    {
        public string IdentityToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
