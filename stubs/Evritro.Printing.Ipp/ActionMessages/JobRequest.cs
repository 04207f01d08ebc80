// Stand-in for the maker's IPP library: a request addressed to one job.
using Evritro.Printing.Ipp.Standard.Operation;

namespace Evritro.Printing.Ipp.ActionMessages
{
    public abstract class JobRequest : Request
    {
        public JobId JobId { get; set; }
    }
}
