// Stand-in for the maker's IPP library: writes IPP requests (RFC 8010).
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Printing.Ipp.Message;

namespace Evritro.Printing.Ipp.Formatters.Protocol
{
    public class IppRequestMessageFormatter
    {
        /// <summary>
        /// Writes the encoded request, then the document if there is one. Without a document the
        /// write to a memory stream is complete when this returns.
        /// </summary>
        public async Task WriteAsync(Stream stream, IppRequestMessage message, CancellationToken cancellationToken = default)
        {
            var header = IppEncoding.Encode(message.Version, (short)message.OperationId, message.RequestId, message.Attributes);
            await stream.WriteAsync(header, cancellationToken).ConfigureAwait(false);
            if (message.Document != null)
                await message.Document.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
        }
    }
}
