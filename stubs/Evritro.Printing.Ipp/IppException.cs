// Stand-in for the maker's IPP library: an IPP operation or transport failure.
using System;

namespace Evritro.Printing.Ipp
{
    public class IppException : Exception
    {
        public IppException(IppStatusCode statusCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public IppStatusCode StatusCode { get; }
    }
}
