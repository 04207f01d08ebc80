// Stand-in for the maker's IPP library: Send-Document request (the last document of the job).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evritro.Printing.Ipp.ActionMessages
{
    public class SendDocumentRequest : JobRequest
    {
        public Func<SendDocumentRequest, Task<Stream>> DocumentStream { get; set; }
    }
}
