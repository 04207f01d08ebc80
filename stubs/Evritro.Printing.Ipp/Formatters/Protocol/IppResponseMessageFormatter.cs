// Stand-in for the maker's IPP library: reads IPP responses (RFC 8010).
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Printing.Ipp.Message;

namespace Evritro.Printing.Ipp.Formatters.Protocol
{
    public class IppResponseMessageFormatter
    {
        public async Task<IppResponseMessage> ReadAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
            IppEncoding.Decode(buffer.ToArray(), out var version, out var code, out var requestId, out var attributes);
            return new IppResponseMessage { Version = version, StatusCode = (IppStatusCode)code, RequestId = requestId, Attributes = attributes };
        }
    }
}
