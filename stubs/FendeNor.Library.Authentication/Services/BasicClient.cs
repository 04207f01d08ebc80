// Stand-in for the maker's sign-in library: HTTP basic sign-in to a printer with the credentials stored for the
// device ("basic:<url>" = "user:password"), else none.
using System;
using System.Net.Http.Headers;
using System.Text;
using FendeNor.Library.Authentication.Interfaces;
using FendeNor.Library.Helpers.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace FendeNor.Library.Authentication.Services
{
    public class BasicClient : IAuthorizationClient
    {
        private readonly IKeyStorage _keyStorage;
        private readonly ILogger _logger;
        private readonly string _deviceUrl;

        public BasicClient(IOptions<Settings> settings, IKeyStorage keyStorage, ILogger logger, string deviceUrl)
        {
            _keyStorage = keyStorage ?? throw new ArgumentNullException(nameof(keyStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceUrl = deviceUrl ?? throw new ArgumentNullException(nameof(deviceUrl));
        }

        public AuthenticationHeaderValue GetAuthorization()
        {
            var credentials = _keyStorage.GetKey("basic:" + _deviceUrl);
            if (credentials == null)
                _logger.LogInformation($"No credentials stored for '{_deviceUrl}'");
            return credentials == null ? null : new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        }

        public string GetIdentity() => _keyStorage.GetKey("basic:" + _deviceUrl)?.Split(':')[0];
    }
}
