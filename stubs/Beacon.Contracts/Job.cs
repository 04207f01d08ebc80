// Stand-in for the maker's Beacon job contracts: one print job as posted to the local service.
using System;

namespace Beacon.Contracts
{
    public class Job
    {
        public Version SchemaVersion { get; set; }
        public DateTime SubmittedTime { get; set; }
        public Guid Customer { get; set; }
        public Guid Identifier { get; set; }
        public JobSource Source { get; set; }
        public string DocumentName { get; set; }
        public User User { get; set; }
        public Application Application { get; set; }
        public Printer Printer { get; set; }
        public Contents Contents { get; set; }
        public string PoliciesViolated { get; set; }
    }
}
