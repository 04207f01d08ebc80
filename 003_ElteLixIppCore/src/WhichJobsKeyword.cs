/*
 * Twelve keywords for selecting jobs; members take default ordinals from zero, so Completed is
 * zero.
 */
namespace ElteLix.IppCore
{
    public enum WhichJobsKeyword
    {
        Completed,
        NotCompleted,
        Aborted,
        All,
        Canceled,
        Fetchable,
        Pending,
        PendingHeld,
        Processing,
        ProcessingStopped,
        ProofPrint,
        Saved
    }
}
