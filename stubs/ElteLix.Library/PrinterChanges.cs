// Stand-in for ElteLix.Library's PrinterChanges: the PRINTER_CHANGE_* flags a printer change monitor is asked for.
using System;

namespace ElteLix.Library
{
    [Flags]
    public enum PrinterChanges
    {
        AddJob = 0x100,
        DeleteJob = 0x400,
    }
}
