using System;
using System.IO;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Core.Common;
using ElteLix.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Service.Communication;
using ElteLix.SecurePullPrint.Service.OpenId;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Xunit;

namespace ElteLix.SecurePullPrint.Service.Tests
{
    /// <summary>The token manager over the identity store and cloud gateway stand-ins.</summary>
    public class UserTokenManagerTests : IDisposable
    {
        private const string Email = "ann@example.com";
        private const string Pin = "4711";
        private readonly string _identityFile = Path.Combine(Path.GetTempPath(), $"identities-{Guid.NewGuid():N}.json");
        private readonly User _user = new User { Name = "ann", Domain = "CONTOSO" };
        private readonly UserIdentityManager _identities;
        private readonly SettingsManager _settings = new SettingsManager();
        private readonly FakeOAuth2Client _oauth = new FakeOAuth2Client();

        public UserTokenManagerTests()
        {
            _identities = new UserIdentityManager(_identityFile);
        }

        public void Dispose()
        {
            File.Delete(_identityFile);
            File.Delete(CloudApiGateway.AccountsFile);
        }

        private UserTokenManager Create(long lifetime = 3600, Action<IUser> interactiveLogon = null)
        {
            File.WriteAllText(CloudApiGateway.AccountsFile, $"{{\"{Email}\": \"{Obfuscation.AssembleEmailPinHash(Email, Pin)}\"}}");
            return new UserTokenManager(_identities, _settings, _oauth, new CloudApiGateway(lifetime), interactiveLogon ?? (_ => throw new InvalidOperationException("no interactive logon expected")));
        }

        [Fact]
        public async Task EmailPinLogin_ThenTokenIsRenewedOnceAndServedFromCache()
        {
            var manager = Create();
            _identities.SetUserInfo(_user, new UserInfo { Email = Email });

            var info = manager.UserLogin(_user, Email, Pin);
            Assert.False(string.IsNullOrEmpty(info.Id));
            Assert.False(string.IsNullOrEmpty(info.RefreshToken));

            var first = await manager.GetUserAccessTokenAsync(_user);
            var second = await manager.GetUserAccessTokenAsync(_user);
            Assert.NotNull(first);
            Assert.Equal(first, second);
            Assert.Equal(info.RefreshToken, _identities.GetUserInfo(_user).RefreshToken); // the renewal at sign-in is cached

            var forced = await manager.GetExistingUserAccessTokenAsync(_user, force: true);
            Assert.NotEqual(first, forced);
        }

        [Fact]
        public async Task TokenWithNoLifetimeLeft_IsRenewedOnEveryCall()
        {
            var manager = Create(lifetime: 0);
            _identities.SetUserInfo(_user, new UserInfo { Email = Email });
            manager.UserLogin(_user, Email, Pin);

            var first = await manager.GetExistingUserAccessTokenAsync(_user);
            var second = await manager.GetExistingUserAccessTokenAsync(_user);
            Assert.NotEqual(first, second);

            _identities.GetUserInfo(_user); // validating the stored identity renews and rotates its refresh token
            Assert.NotNull(await manager.GetExistingUserAccessTokenAsync(_user));
        }

        [Fact]
        public async Task RevokedRefreshToken_GivesNoTokenAndClearsTheIdentity()
        {
            var manager = Create();
            _identities.SetUserInfo(_user, new UserInfo { Email = Email });
            manager.UserLogin(_user, Email, Pin);
            manager.Dispose();

            // A cloud that did not issue the stored refresh token refuses it.
            var restarted = Create();
            Assert.Null(await restarted.GetExistingUserAccessTokenAsync(_user));
            Assert.Null(_identities.GetUserInfo(_user));
        }

        [Fact]
        public void UserLogin_OtherNameIsRefusedLocallyAndWrongPinByTheServer()
        {
            var manager = Create();
            _identities.SetUserInfo(_user, new UserInfo { Email = Email });

            Assert.Null(manager.UserLogin(_user, "bob@example.com", Pin));
            var refused = manager.UserLogin(_user, Email, "0000"); // the server's 401 answer gives an empty UserInfo
            Assert.Null(refused.Id);
            Assert.Null(refused.RefreshToken);
            Assert.Null(_identities.GetUserInfo(_user).RefreshToken);
        }

        [Fact]
        public async Task OpenId_LoginStoresTheUserAndRenewsThroughTheOAuth2Client()
        {
            _settings.Apply(new ServiceSettings { SecureReleaseSettings = new SecureReleaseSettings { AuthenticationProvider = AuthenticationProvider.OpenId } });
            var manager = Create();

            Assert.True(await manager.OpenIdUserLoginAsync(_user, "code", "verifier", "http://localhost/cb"));
            Assert.Equal("refresh-1", _identities.GetUserInfo(_user).RefreshToken);
            var cached = _oauth.LastAccessToken;
            Assert.Equal(cached, await manager.GetUserAccessTokenAsync(_user));

            var renewed = await manager.GetExistingUserAccessTokenAsync(_user, force: true);
            Assert.Equal(_oauth.LastAccessToken, renewed);
            Assert.NotEqual(cached, renewed);

            _oauth.Email = "not-an-address";
            Assert.False(await manager.OpenIdUserLoginAsync(_user, "code", "verifier", "http://localhost/cb"));
        }

        [Fact]
        public async Task PinUserWithoutPin_SignsInInteractivelyAndWaitsForTheIdentity()
        {
            _settings.Apply(new ServiceSettings { SecureReleaseSettings = new SecureReleaseSettings { PinCodeEnabled = true, AuthenticationProvider = AuthenticationProvider.OpenId } });
            var started = 0;
            UserTokenManager manager = null;
            manager = Create(interactiveLogon: user =>
            {
                started++;
                // The sign-in app completes the OpenId login, which adds the identity.
                Task.Run(() => manager.OpenIdUserLoginAsync(user, "code", "verifier", "http://localhost/cb"));
            });

            var token = await manager.GetUserAccessTokenAsync(_user);
            Assert.Equal(1, started);
            Assert.Equal(_oauth.LastAccessToken, token);
        }

        private sealed class FakeOAuth2Client : IOAuth2Client
        {
            private int _count;
            public string Email { get; set; } = UserTokenManagerTests.Email;
            public string LastAccessToken { get; private set; }

            public Task<Token> GetAccessTokenAsync(string authCode, string authCodeVerifier, string redirectUri) => Task.FromResult(NewToken());

            public Task<Token> GetAccessTokenAsync(string refreshToken) => Task.FromResult(refreshToken != null && refreshToken.StartsWith("refresh-") ? NewToken() : null);

            public Task<UserInfo> GetUserInfoAsync(string accessToken) => Task.FromResult(new UserInfo { Id = "sub-1", Email = Email });

            private Token NewToken()
            {
                _count++;
                LastAccessToken = "access-" + _count;
                return new Token(LastAccessToken, "Bearer", 3600, "refresh-" + _count);
            }
        }
    }
}
