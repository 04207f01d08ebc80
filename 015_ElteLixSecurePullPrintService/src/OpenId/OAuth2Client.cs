using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Interfaces;
using Newtonsoft.Json.Linq;

namespace ElteLix.SecurePullPrint.Service.OpenId
{
    /// <summary>
    /// OAuth2 (RFC 6749, PKCE) client of the login API: "{base}/token" for the code and refresh grants and
    /// "{base}/userinfo" for the user's claims.
    /// </summary>
    public class OAuth2Client : IOAuth2Client
    {
        private readonly Uri _baseUri;
        private readonly string _clientId;
        private readonly HttpClient _httpClient;

        public OAuth2Client(Uri baseUri, string clientId, HttpClient httpClient = null)
        {
            _baseUri = baseUri;
            _clientId = clientId;
            _httpClient = httpClient ?? new HttpClient();
        }

        public Task<Token> GetAccessTokenAsync(string authCode, string authCodeVerifier, string redirectUri)
        {
            return RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = authCode,
                ["code_verifier"] = authCodeVerifier,
                ["redirect_uri"] = redirectUri,
                ["client_id"] = _clientId
            });
        }

        public Task<Token> GetAccessTokenAsync(string refreshToken)
        {
            return RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = _clientId
            });
        }

        public async Task<UserInfo> GetUserInfoAsync(string accessToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, Endpoint("userinfo")))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                using (var response = await _httpClient.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    var claims = JObject.Parse(await response.Content.ReadAsStringAsync());
                    return new UserInfo { Id = (string)claims["sub"], Email = (string)claims["email"] };
                }
            }
        }

        private async Task<Token> RequestTokenAsync(Dictionary<string, string> form)
        {
            using (var response = await _httpClient.PostAsync(Endpoint("token"), new FormUrlEncodedContent(form)))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogError($"[OAuth2Client.RequestTokenAsync] {form["grant_type"]} grant failed: {(int)response.StatusCode}");
                    return null;
                }
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                return new Token((string)json["access_token"], (string)json["token_type"], (long?)json["expires_in"] ?? 0,
                    (string)json["refresh_token"] ?? form.GetValueOrDefault("refresh_token"));
            }
        }

        private Uri Endpoint(string path)
        {
            if (_baseUri == null)
            {
                throw new InvalidOperationException("No login API configured.");
            }
            return new Uri(_baseUri.AbsoluteUri.TrimEnd('/') + "/" + path);
        }
    }
}
