// Stand-in for the maker's sign-in library: one way of signing in to a printer.
using System.Net.Http.Headers;

namespace FendeNor.Library.Authentication.Interfaces
{
    public interface IAuthorizationClient
    {
        /// <summary>The Authorization header for the printer, or null when no sign-in is available.</summary>
        AuthenticationHeaderValue GetAuthorization();

        /// <summary>Who is signed in, or null.</summary>
        string GetIdentity();
    }
}
