// Stand-in for ElteLix.SecurePullPrint.Interfaces.IppAccessTokenResponse (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Interfaces
{
    public class IppAccessTokenResponse
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public long? ExpiresIn { get; set; }
        public string RefreshToken { get; set; }
    }
}
