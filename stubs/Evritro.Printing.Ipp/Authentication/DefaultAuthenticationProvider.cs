// Stand-in for the maker's IPP library: no credentials (uri-authentication "none" or "requesting-user-name").
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Evritro.Printing.Ipp.Authentication
{
    public class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        public Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
