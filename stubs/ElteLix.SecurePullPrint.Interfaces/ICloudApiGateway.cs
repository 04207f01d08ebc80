// Stand-in for ElteLix.SecurePullPrint.Interfaces.ICloudApiGateway (maker's library, not in the repository).
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Interfaces
{
    /// <summary>The cloud's REST API as the service calls it.</summary>
    public interface ICloudApiGateway
    {
        void UpdateReportingUser(string accessToken, string localPart, string domainPart);
        EmailLoginResponse EmailLogin(IUser user, string email, string emailPinHash);
        IppAccessTokenResponse IppAccessToken(string refreshToken);
    }
}
