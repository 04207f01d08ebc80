// Stand-in for the maker's IPP library: "job-state" values (RFC 8011 5.3.7).
namespace Evritro.Printing.Ipp
{
    public enum IppJobState
    {
        Pending = 3,
        PendingHeld = 4,
        Processing = 5,
        ProcessingStopped = 6,
        Cancelled = 7,
        Aborted = 8,
        Completed = 9
    }
}
