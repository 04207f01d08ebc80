// Stand-in for the maker's IPP library: puts credentials on an outgoing IPP HTTP request.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Evritro.Printing.Ipp.Authentication
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
