// Stand-in for ElteLix.Library's PrintJobStatus: the spooler's JOB_STATUS flags that the callers test.
using System;

namespace ElteLix.Library
{
    [Flags]
    public enum PrintJobStatus
    {
        PendingDeletion = 0x4,
        Printing = 0x10,
        Printed = 0x80,
        Deleted = 0x100,
        Complete = 0x1000,
    }
}
