// Stand-in for the maker's IPP library: a printer answered with an error status.
using System.Linq;
using Evritro.Printing.Ipp.Extensions;
using Evritro.Printing.Ipp.Message;

namespace Evritro.Printing.Ipp
{
    public class IppResponseException : IppException
    {
        public IppResponseException(IppResponseMessage response)
            : base(response.StatusCode, response.GetStatusMessages().FirstOrDefault() ?? response.StatusCode.ToString())
        {
            Response = response;
        }

        public IppResponseMessage Response { get; }
    }
}
