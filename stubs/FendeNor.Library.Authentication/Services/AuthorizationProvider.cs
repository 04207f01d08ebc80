// Stand-in for the maker's sign-in library: signs IPP requests with a client's sign-in; without one the sign-in
// counts as cancelled.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Authentication;
using FendeNor.Library.Authentication.Interfaces;

namespace FendeNor.Library.Authentication.Services
{
    public class AuthorizationProvider : IAuthenticationProvider
    {
        private readonly IAuthorizationClient _client;

        public AuthorizationProvider(IAuthorizationClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = _client.GetAuthorization()
                ?? throw new IppException(IppStatusCode.ClientErrorNotAuthenticated, "Authentication Cancelled");
            return Task.CompletedTask;
        }

        public string GetIdentityToken() => _client.GetIdentity();
    }
}
