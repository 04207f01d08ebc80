/*
 * Sends IPP requests through the base client and makes sure each one carries an authentication
 * provider. Either PostAsync overload replaces a null provider with DefaultAuthenticationProvider
 * and then delegates to the base class, passing every other argument through unchanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Authentication;
using Evritro.Printing.Ipp.Message;

namespace FendeNor.Library.Ipp
{
    public class IppProxyClient : IppClient
    {
        public IppProxyClient(HttpClient client, ILogger<IppClient> logger) : base(client, logger)
        {
        }

        /// <summary>
        /// A caller that omits the provider gets the null default, so the substitution keeps null
        /// from reaching the base call. A provider passed explicitly is forwarded as is.
        /// </summary>
        public override Task<IppResponseMessage> PostAsync(Uri requestUri, IppRequestMessage ippRequestMessage, IAuthenticationProvider authenticationProvider = null,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            CancellationToken cancellationToken = default)
        {
            return base.PostAsync(requestUri, ippRequestMessage, authenticationProvider ?? DefaultAuthenticationProvider, completionOption, cancellationToken);
        }

        /// <summary>
        /// The string-URI overload applies the same substitution, so both entry points authenticate
        /// alike.
        /// </summary>
        public override Task<IppResponseMessage> PostAsync(string requestUri, IppRequestMessage request, IAuthenticationProvider authenticationProvider = null,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            CancellationToken cancellationToken = default)
        {
            return base.PostAsync(requestUri, request, authenticationProvider ?? DefaultAuthenticationProvider, completionOption, cancellationToken);
        }
    }
}
