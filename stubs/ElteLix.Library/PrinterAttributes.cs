// Stand-in for ElteLix.Library's PrinterAttributes: the PRINTER_ATTRIBUTE_* flags the callers test.
using System;

namespace ElteLix.Library
{
    [Flags]
    public enum PrinterAttributes
    {
        KeepPrintedJobs = 0x100,
    }
}
