// Stand-in for the maker's IPP library: how long and how often a request is repeated (or a job polled).
using System;

namespace Evritro.Printing.Ipp.ActionMessages
{
    public class RequestRetryPolicy
    {
        public TimeSpan RetryPeriod { get; set; }
        public TimeSpan RetryInterval { get; set; }
    }
}
