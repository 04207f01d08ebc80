// Stand-in for the cloud REST gateway of ElteLix.SecurePullPrint.Service.Communication (maker's library, not in the
// repository): the cloud's sign-in and token service is not rebuilt. The stand-in signs in the e-mail/PIN accounts
// listed in one file under the temp folder (JSON, e-mail to PIN hash), hands out refresh and access tokens, and
// renews only the refresh tokens it issued (kept in memory). The sign-in is asked over HTTP of an HttpListener it hosts
// on a free loopback port, so a refused sign-in is a WebException carrying the 401 response, as from the cloud.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.JobManager;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    public class CloudApiGateway : ICloudApiGateway
    {
        private readonly ConcurrentDictionary<string, string> _userIds = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, string> _refreshTokens = new ConcurrentDictionary<string, string>();
        private static readonly Lazy<Uri> SignInUri = new Lazy<Uri>(StartSignIn);

        public CloudApiGateway(long accessTokenLifetimeSeconds = 3600)
        {
            AccessTokenLifetimeSeconds = accessTokenLifetimeSeconds;
        }

        public long AccessTokenLifetimeSeconds { get; }

        /// <summary>The accounts the cloud knows: a JSON object of e-mail address to PIN hash.</summary>
        public static string AccountsFile { get; set; } = Path.Combine(Path.GetTempPath(), "SecurePullPrint.CloudAccounts.json");

        public EmailLoginResponse EmailLogin(IUser user, string email, string emailPinHash)
        {
            WebRequest.Create(new Uri(SignInUri.Value, $"EmailLogin?email={Uri.EscapeDataString(email ?? "")}&hash={Uri.EscapeDataString(emailPinHash ?? "")}")).GetResponse().Dispose();

            var userId = _userIds.GetOrAdd(email, _ => Guid.NewGuid().ToString());
            var refreshToken = NewToken();
            _refreshTokens[refreshToken] = userId;
            return new EmailLoginResponse { IdentityToken = IdentityToken(userId, email), RefreshToken = refreshToken };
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
        }

        /// <summary>The cloud's sign-in check: 200 for a listed e-mail with its PIN hash, else 401.</summary>
        private static Uri StartSignIn()
        {
            LoopbackListener.Start(request => Task.FromResult(
                Accounts().TryGetValue(request.QueryString["email"] ?? "", out var hash) && hash == request.QueryString["hash"] ? 200 : 401), out var uri);
            return uri;
        }

        private static Dictionary<string, string> Accounts()
        {
            var accounts = File.Exists(AccountsFile) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(AccountsFile)) : null;
            return new Dictionary<string, string>(accounts ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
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
