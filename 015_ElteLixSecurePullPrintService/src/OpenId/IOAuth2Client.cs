using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service.OpenId
{
    /// <summary>The OpenId provider's token and user-info endpoints; a failed token request gives null.</summary>
    public interface IOAuth2Client
    {
        Task<Token> GetAccessTokenAsync(string authCode, string authCodeVerifier, string redirectUri);
        Task<Token> GetAccessTokenAsync(string refreshToken);
        Task<UserInfo> GetUserInfoAsync(string accessToken);
    }
}
