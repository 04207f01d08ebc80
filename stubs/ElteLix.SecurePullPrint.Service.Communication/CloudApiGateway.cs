// Stand-in for the cloud REST gateway of ElteLix.SecurePullPrint.Service.Communication (maker's library, not in the
// repository): the cloud's sign-in and token service is not rebuilt. The stand-in keeps its accounts and tokens in
// memory: it signs in the e-mail/PIN accounts registered with it, hands out refresh and access tokens, and renews
// only the refresh tokens it issued.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using ElteLix.SecurePullPrint.Interfaces;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    public class CloudApiGateway : ICloudApiGateway
    {
        private readonly ConcurrentDictionary<string, (string UserId, string Hash)> _accounts = new ConcurrentDictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, string> _refreshTokens = new ConcurrentDictionary<string, string>();

        public CloudApiGateway(long accessTokenLifetimeSeconds = 3600)
        {
            AccessTokenLifetimeSeconds = accessTokenLifetimeSeconds;
        }

        public long AccessTokenLifetimeSeconds { get; }

        /// <summary>The last reporting user per access token (local part, domain part).</summary>
        public ConcurrentDictionary<string, (string Local, string Domain)> ReportingUsers { get; } = new ConcurrentDictionary<string, (string, string)>();

        /// <summary>Registers an e-mail account with the hash of its PIN; returns the account's user id.</summary>
        public string RegisterAccount(string email, string emailPinHash)
        {
            return _accounts.AddOrUpdate(email, _ => (Guid.NewGuid().ToString(), emailPinHash), (_, a) => (a.UserId, emailPinHash)).UserId;
        }

        /// <summary>Ends a session: the refresh token can no longer be renewed.</summary>
        public bool Revoke(string refreshToken) => _refreshTokens.TryRemove(refreshToken ?? string.Empty, out _);

        public EmailLoginResponse EmailLogin(IUser user, string email, string emailPinHash)
        {
            if (!_accounts.TryGetValue(email ?? string.Empty, out var account) || account.Hash != emailPinHash)
            {
                throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
            }

            var refreshToken = NewToken();
            _refreshTokens[refreshToken] = account.UserId;
            return new EmailLoginResponse { IdentityToken = IdentityToken(account.UserId, email), RefreshToken = refreshToken };
        }

        /// <summary>Renews a refresh token it issued (rotating it); null when the token is unknown or revoked.</summary>
        public IppAccessTokenResponse IppAccessToken(string refreshToken)
        {
            if (refreshToken == null || !_refreshTokens.TryRemove(refreshToken, out var userId))
            {
                return null;
            }

            var newRefreshToken = NewToken();
            _refreshTokens[newRefreshToken] = userId;
            var accessToken = NewToken();
            return new IppAccessTokenResponse { AccessToken = accessToken, TokenType = "Bearer", ExpiresIn = AccessTokenLifetimeSeconds, RefreshToken = newRefreshToken };
        }

        public void UpdateReportingUser(string accessToken, string localPart, string domainPart)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
            }
            ReportingUsers[accessToken] = (localPart, domainPart);
        }

        private static string NewToken() => Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');

        /// <summary>An unsigned JWT whose "sub" claim is the user id.</summary>
        private static string IdentityToken(string userId, string email)
        {
            static string Encode(object o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Encode(new { alg = "none", typ = "JWT" }) + "." + Encode(new { sub = userId, email }) + ".";
        }
    }
}
