// Stand-in for the maker's sign-in library: OAuth sign-in to a printer. No sign-in dialog here: it uses the
// token and identity stored for the device ("token:<url>", "identity:<url>"), else none.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FendeNor.Library.Authentication.Interfaces;
using FendeNor.Library.Helpers.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace FendeNor.Library.Authentication.Services
{
    public class TokenClient : IAuthorizationClient
    {
        private readonly IKeyStorage _keyStorage;
        private readonly ILogger _logger;
        private readonly string _deviceUrl;

        public TokenClient(HttpClient httpClient, IOptions<Settings> settings, IKeyStorage keyStorage, ILogger logger, string deviceUrl)
        {
            _keyStorage = keyStorage ?? throw new ArgumentNullException(nameof(keyStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceUrl = deviceUrl ?? throw new ArgumentNullException(nameof(deviceUrl));
        }

        public AuthenticationHeaderValue GetAuthorization()
        {
            var token = _keyStorage.GetKey("token:" + _deviceUrl);
            if (token == null)
                _logger.LogInformation($"No token stored for '{_deviceUrl}'");
            return token == null ? null : new AuthenticationHeaderValue("Bearer", token);
        }

        public string GetIdentity() => _keyStorage.GetKey("token:" + _deviceUrl) == null ? null : _keyStorage.GetKey("identity:" + _deviceUrl);
    }
}
