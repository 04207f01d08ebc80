// Stand-in for the maker's IPP library: Print-Job request; the document is opened when the request is sent.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evritro.Printing.Ipp.ActionMessages
{
    public class PrintJobRequest : Request
    {
        public Func<PrintJobRequest, Task<Stream>> DocumentStream { get; set; }
    }
}
