/*
 * Supplies per-user access tokens, cached case-insensitively under a domain\name key. A request is
 * served from the cache, renewed with the refresh token stored by the identity manager, or,
 * failing that, obtained by starting an interactive logon. That logon waits on a per-user
 * completion source, which the IdentityAdded handler completes. Renewal goes to the OAuth2 client
 * or the cloud gateway, depending on the authentication provider in the last-known-good settings.
 * The constructor subscribes to three identity-manager events and Dispose unsubscribes them.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Core.Common;
using ElteLix.SecurePullPrint.Interfaces;
using IUser = Evritro.Mps.SecurePullPrint.Interfaces.IUser;

namespace ElteLix.SecurePullPrint.Service.OpenId
{
    public interface IUserTokenManager
    {
        Task<string> GetUserAccessTokenAsync(IUser user, bool force = false);
        Task<string> GetExistingUserAccessTokenAsync(IUser user, bool force = false);
        Task<Token> RenewTokensFromServerAsync(IUser user, string refreshToken);
        UserInfo UserLogin(IUser user, string username, string password);
        Task<bool> OpenIdUserLoginAsync(IUser user, string authCode, string authCodeVerifier, string redirectUri);
    }

    public class UserTokenManager : IUserTokenManager, IDisposable
    {
        private readonly IUserIdentityManager _userIdentityManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IOAuth2Client _oAuth2Client;
        private readonly Action<IUser> _startInteractiveLogon;
        /// <summary>
        /// Keyed by KeyFor; because the comparer ignores case, "CORP\Alice" and "corp\alice" share
        /// one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Token> _tokens = new ConcurrentDictionary<string, Token>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// At most one entry per user with a logon in progress; it is completed by
        /// OnUserIdentityManager_IdentityAdded and removed in the finally block of
        /// InteractiveOpenIdLoginAsync.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<object>> _pendingLoginTasks = new ConcurrentDictionary<string, TaskCompletionSource<object>>(StringComparer.OrdinalIgnoreCase);
        private const int InteractiveLogonTimeoutInMinutes = 15;
		private readonly ICloudApiGateway _cloudApiGateway;

		public UserTokenManager(IUserIdentityManager userIdentityManager, ISettingsManager settingsManager, IOAuth2Client oAuth2Client, ICloudApiGateway cloudApiGateway = null, Action<IUser> startInteractiveLogon = null)
        {
            _userIdentityManager = userIdentityManager ?? throw new ArgumentNullException(nameof(userIdentityManager));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _oAuth2Client = oAuth2Client ?? throw new ArgumentNullException(nameof(oAuth2Client));
            // When no launcher is given, InteractiveLogon_DefaultAction starts the desktop app in
            // the user's session.
            _startInteractiveLogon = startInteractiveLogon ?? InteractiveLogon_DefaultAction;
			_cloudApiGateway = cloudApiGateway ?? throw new ArgumentNullException(nameof(cloudApiGateway));

            // Each handler attached here is detached in Dispose; keep the two lists in step or the
            // identity manager keeps this instance alive.
            _userIdentityManager.IdentityAdded += OnUserIdentityManager_IdentityAdded;
            _userIdentityManager.IdentityRemoved += OnUserIdentityManager_IdentityRemoved;
            _userIdentityManager.IdentityValidating += OnUserIdentityManager_IdentityValidating;
        }

        /// <summary>
        /// The user info is stored before the email check, so a false result can still leave
        /// identity info set for the user. The token is cached only when the method returns true.
        /// </summary>
        public async Task<bool> OpenIdUserLoginAsync(IUser user, string authCode, string authCodeVerifier, string redirectUri)
        {
            var token = await _oAuth2Client.GetAccessTokenAsync(authCode, authCodeVerifier, redirectUri);
            if (token == null)
            {
                return false;
            }

            var info = await _oAuth2Client.GetUserInfoAsync(token.AccessToken);
            info.RefreshToken = token.RefreshToken;
            _userIdentityManager.SetUserInfo(user, info);

			var emailSplit = info.Email?.Split('@');
			if ((emailSplit?.Length ?? 0) < 2)
			{
				Logger.LogError("Expected email claim '" + info.Email + "' to be an email address.");
				return false;
			}

			// A failure to update the reporting user is only logged; the login itself still
			// succeeds.
			try
			{
				_cloudApiGateway.UpdateReportingUser(token.AccessToken, emailSplit?[0], emailSplit?[1]);
			}
			catch (Exception ex)
			{
				Logger.LogError($"There was an error in updating reporting user, exception was {ex}");
			}
			
			var key = KeyFor(user);
            _tokens[key] = token;
            return true;
        }

        /// <summary>
        /// Returns null only when nothing is cached and no refresh token is stored. A usable cached
        /// access token is returned while at least 10% of its lifetime remains; otherwise, or when
        /// force is set, the token is renewed from the server.
        /// </summary>
        public async Task<string> GetExistingUserAccessTokenAsync(IUser user, bool force = false)
        {
            var key = KeyFor(user);
            Logger.Log($"[UserTokenManager.GetExistingUserAccessTokenAsync] Getting token for user {user} key {key} force {force}...");

            if (!_tokens.TryGetValue(key, out var token) || token == null)
            {
                var userInfo = _userIdentityManager.GetUserInfo(user);
                if (string.IsNullOrEmpty(userInfo?.RefreshToken))
                {
                    return null;
                }

                // A token built only from a refresh token has no access token, so the check below
                // always falls through to renewal.
                token = FromRefreshToken(userInfo.RefreshToken) ?? throw new Exception("Impossible null token");
            }

            Logger.Log($"[UserTokenManager.GetExistingUserAccessTokenAsync] Got cached access token expire on {token.ExpireDateTime.ToLocalTime().ToString("G")}, duration {token.ExpiresIn} secs");
            if (!force && token.AccessToken != null && !token.ShouldRefresh())
            {
				return token.AccessToken;
            }

            token = await RenewTokensFromServerAsync(user, token.RefreshToken);
            // A null server result passes through as null, whereas a token without an access token
            // is treated as an error.
            return token == null ? null : (token.AccessToken ?? throw new Exception("Failed to acquire existing user's access token."));
        }

        /// <summary>
        /// Falls back to interactive logon when no existing token is available or when a PIN is
        /// required but not set. After the logon it renews from the refresh token that the logon
        /// stored in the identity manager.
        /// </summary>
        public async Task<string> GetUserAccessTokenAsync(IUser user, bool force = false)
        {
            var token = await GetExistingUserAccessTokenAsync(user, force);
            if (token != null)
            {
                // Even a valid token is discarded here when PIN codes are enabled and the user has
                // none, which forces the interactive path.
                if (!PinUserHasNoPin(user))
                return token;
                
				Logger.Log($"[UserTokenManager.GetUserAccessTokenAsync] {nameof(PinUserHasNoPin)}. Need re-login ...");
            }

            Logger.Log($"[UserTokenManager.GetUserAccessTokenAsync] starting interactive Login ...");
            await InteractiveOpenIdLoginAsync(user);
            var info = _userIdentityManager.GetUserInfo(user) ?? throw new Exception("Interactive login did not return a user token.");
            var initialToken = FromRefreshToken(info.RefreshToken);
            var refreshedToken = await RenewTokensFromServerAsync(user, initialToken.RefreshToken);

            var accessToken = refreshedToken?.AccessToken;
            if (accessToken == null)
            {
                throw new Exception("Failed to get user's access token.");
            }

            return accessToken;
        }

        /// <summary>
        /// Returns null when the username differs from the stored email (an ordinal, case-sensitive
        /// comparison). It returns an empty UserInfo on HTTP 401 and otherwise the stored user info
        /// after the email login.
        /// </summary>
        public UserInfo UserLogin(IUser user, string username, string password)
        {
            var info = _userIdentityManager.GetUserInfo(user);
            if (info.Email != username)
            {
                return null;
            }
			
            var combinedHash = Obfuscation.AssembleEmailPinHash(username, password);
            try
            {
                var result = _cloudApiGateway.EmailLogin(user, username, combinedHash);
                var userId = Obfuscation.GetUserReferenceIdFromToken(result.IdentityToken);

                // Without a user id from the identity token the stored info is left unchanged, and
                // the previous info is returned.
                if (userId != null)
                {
                    _userIdentityManager.SetUserInfo(user, new UserInfo()
                    {
                        Id = userId,
                        Email = username,
                        RefreshToken = result.RefreshToken
                    });
                }
                return _userIdentityManager.GetUserInfo(user); 
            }
            catch (Exception exception)
            {
				// The WebException may be thrown directly or wrapped one level deep as the inner
				// exception; both are checked for a 401 response.
				var invalidLogin = (exception as WebException ?? exception.InnerException as WebException)?.Response as HttpWebResponse;
                if (invalidLogin?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Logger.Log("[UserTokenManager.UserLogin] Exception: {0}", exception.Message);
                    return new UserInfo();
                }

                throw;
            }
        }

        /// <summary>
        /// True only when the provider is not None, PIN codes are enabled, and the user info is
        /// missing or has HasPin false. Missing settings make the method return false.
        /// </summary>
        private bool PinUserHasNoPin(IUser user)
        {
            var secureReleaseSettings = _settingsManager.Settings?.SecureReleaseSettings;

            if (secureReleaseSettings?.AuthenticationProvider == AuthenticationProvider.None)
                return false;
            
            if (secureReleaseSettings?.PinCodeEnabled != true)
                return false;

            var userInfo = _userIdentityManager.GetUserInfo(user);
            if (!(userInfo?.HasPin ?? false))
            {
                Logger.Log($"[{nameof(PinUserHasNoPin)}] Pin user has no pin set.");
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            _userIdentityManager.IdentityAdded -= OnUserIdentityManager_IdentityAdded;
            _userIdentityManager.IdentityRemoved -= OnUserIdentityManager_IdentityRemoved;
            _userIdentityManager.IdentityValidating -= OnUserIdentityManager_IdentityValidating;
        }

        /// <summary>
        /// A null result evicts the cached token and passes null to SetRefreshToken; otherwise both
        /// the cache and the stored refresh token are replaced.
        /// </summary>
        public async Task<Token> RenewTokensFromServerAsync(IUser user, string refreshToken)
        {
            var token = await RenewTokensAsync(user, refreshToken);
            var key = KeyFor(user);

            if (token == null)
            {
                _tokens.TryRemove(key, out _);
            }
            else
            {
                _tokens[key] = token;
            }

            _userIdentityManager.SetRefreshToken(user, token?.RefreshToken);
            return token;
        }

        private async Task<Token> RenewTokensAsync(IUser user, string refreshToken)
        {
            Logger.Log($"[UserTokenManager.RenewTokensAsync] Requesting an access token for user {user.Name} from server...");

            Token token = null;
			// The provider is read from LastKnownGood here, whereas PinUserHasNoPin reads from
			// Settings.
			if (_settingsManager.LastKnownGood.SecureReleaseSettings.AuthenticationProvider == AuthenticationProvider.OpenId)
			{
				token = await _oAuth2Client.GetAccessTokenAsync(refreshToken);
			}
			else
			{
				var ippAccessTokenResponse = _cloudApiGateway.IppAccessToken(refreshToken);
				if (ippAccessTokenResponse != null)
				{
					// A missing ExpiresIn becomes 0, so the token expires at creation and
					// ShouldRefresh reports true immediately.
					token = new Token(ippAccessTokenResponse.AccessToken, ippAccessTokenResponse.TokenType,
						ippAccessTokenResponse.ExpiresIn ?? 0, ippAccessTokenResponse.RefreshToken);
				}
			}

			Logger.Log($"[UserTokenManager.RenewTokensAsync] Got token from server expire: {token?.ExpireDateTime.ToString("G")}, in: {token?.ExpiresIn} secs");
            return token;
        }

        private void OnUserIdentityManager_IdentityAdded(object sender, IdentityAddedEventArgs e)
        {
            var key = KeyFor(e.User);
            if (_pendingLoginTasks.TryGetValue(key, out var source))
            {
                source.TrySetResult(null);
            }
        }

        private void OnUserIdentityManager_IdentityRemoved(object sender, IdentityRemovedEventArgs e)
        {
            var key = KeyFor(e.User);
            _tokens.TryRemove(key, out _);
        }

        /// <summary>
        /// Runs synchronously and blocks on the server call. The call is skipped when the cached
        /// token carries the same refresh token and is not near expiry. Revoked is set only when
        /// the server returns no token; an exception is logged and leaves the event args untouched.
        /// </summary>
        private void OnUserIdentityManager_IdentityValidating(object sender, IdentityValidatingEventArgs e)
        {
            Logger.Log($"[{nameof(UserTokenManager)}.{nameof(OnUserIdentityManager_IdentityValidating)}] Validating refresh token for user {e.User}");
            var key = KeyFor(e.User);
            if (_tokens.TryGetValue(key, out var token))
            {
                if (token?.RefreshToken == e.RefreshToken && !token.ShouldRefresh())
                {
                    return;
                }
            }

            try
            {
                token = RenewTokensAsync(e.User, e.RefreshToken).GetAwaiter().GetResult();
                e.Revoked = token == null;
                if (token != null)
                {
                    _tokens[key] = token;
                }

                // Keeps the incoming refresh token when the server returned none.
                e.RefreshToken = token?.RefreshToken ?? e.RefreshToken;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"[{nameof(UserTokenManager)}.{nameof(OnUserIdentityManager_IdentityValidating)}]");
            }
        }

        /// <summary>
        /// Example: Domain "CORP", Name "alice" gives "CORP\alice".
        /// </summary>
        private static string KeyFor(IUser user)
        {
            return $"{user.Domain}\\{user.Name}";
        }

        private Token FromRefreshToken(string refreshToken)
        {
            return new Token(null, "refresh_token", 0, refreshToken);
        }

        /// <summary>
        /// A caller that finds a pending entry joins it. AddOrUpdate returns the existing source if
        /// another thread added one in between, so concurrent callers await the same task. The
        /// launcher still runs for each caller.
        /// </summary>
        private async Task InteractiveOpenIdLoginAsync(IUser user)
        {
            var key = KeyFor(user);
            TaskCompletionSource<object> completionSource = null;
            if (_pendingLoginTasks.TryGetValue(key, out completionSource))
            {
				Logger.LogVerbose("[UserTokenManager.InteractiveOpenIdLoginAsync] There is already an on-going interative logon for {0}.", user.Name);
            }
            else
            {
                completionSource = _pendingLoginTasks.AddOrUpdate(
                    key,
                    new TaskCompletionSource<object>(),
                    (k, v) => v);
            }

            try
            {
				Logger.LogVerbose("[UserTokenManager.InteractiveOpenIdLoginAsync] Starting interative logon for {0}.", user.Name);
                // An exception from the launcher propagates; the finally block still removes the
                // pending entry.
                _startInteractiveLogon(user);

                var loginTask = completionSource.Task;
                // If IdentityAdded does not fire within 15 minutes, the wait ends with an
                // exception.
                if ((await Task.WhenAny(loginTask,
                    Task.Delay(TimeSpan.FromMinutes(InteractiveLogonTimeoutInMinutes)))) != loginTask)
                {
					Logger.Log("[UserTokenManager.InteractiveOpenIdLoginAsync] Timed out waiting for interactive logon. User={0}.", user.Name);
					throw new Exception("Timed out waiting for interactive logon.");
                }

				Logger.Log("[UserTokenManager.InteractiveOpenIdLoginAsync] Done interactive logon. User={0}.", user.Name);
			}
            finally
            {
                // Removal on every exit lets the next call start a fresh logon.
                _pendingLoginTasks.TryRemove(key, out var _);
            }
        }

        /// <summary>
        /// Converts the user to the concrete User type when needed, looks up that user's session,
        /// and launches the "SetupGuide" app there. A session id of zero or below throws.
        /// </summary>
        private void InteractiveLogon_DefaultAction(IUser user)
        {
            var userToLogon = user as Evritro.Mps.SecurePullPrint.Interfaces.User;
            
            if (!(user is Evritro.Mps.SecurePullPrint.Interfaces.User))
            {
                userToLogon = UserFactory.UserFrom(user.Name, user.Domain);
            }
            
            
            var sessionId = ServiceLocator.Users.FindUserSession(userToLogon.Name, userToLogon.Domain, userToLogon.IsLocal);
            if (sessionId <= 0)
            {
                throw new Exception($"Cannot find session for user '{user.Name}'");
            }

            ServiceLocator.Users.StartElectronApp(sessionId, "SetupGuide", "--started-by-spooler");
        }        
    }
}
