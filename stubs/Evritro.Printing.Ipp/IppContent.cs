// Stand-in for the maker's IPP library: an IPP request as HTTP content (application/ipp).
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Evritro.Printing.Ipp.Formatters.Protocol;
using Evritro.Printing.Ipp.Message;

namespace Evritro.Printing.Ipp
{
    internal class IppContent : HttpContent
    {
        private readonly IppRequestMessage _message;
        private readonly long _documentStart;

        public IppContent(IppRequestMessage message)
        {
            _message = message;
            _documentStart = message.Document?.CanSeek == true ? message.Document.Position : 0;
            Headers.ContentType = new MediaTypeHeaderValue("application/ipp");
        }

        /// <summary>A resend (HTTP retry) starts the document again from where it started.</summary>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            if (_message.Document?.CanSeek == true)
                _message.Document.Position = _documentStart;
            return new IppRequestMessageFormatter().WriteAsync(stream, _message);
        }

        protected override bool TryComputeLength(out long length)
        {
            length = 0;
            return false;
        }
    }
}
