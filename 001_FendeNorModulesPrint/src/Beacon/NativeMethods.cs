/*
 * Declares the Windows print spooler calls, from winspool.drv, used to open a printer handle, read
 * one job's details into a byte buffer and close the handle again. A handle from OpenPrinter is
 * what GetJob needs, and it should be released with ClosePrinter. JobInfo1 is a sequential-layout
 * class whose fields follow the level-1 job record.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeNor.Modules.Print.Beacon
{
    internal static class NativeMethods
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool OpenPrinter(
            string pPrinterName,
            ref IntPtr hPrinter,
            IntPtr pDefault);

        /// <summary>
        /// If cbBuf is too small, the call fails and cbNeeded reports how many bytes the job record
        /// requires, so callers can size pBuffer and call again.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool GetJob(
            IntPtr hPrinter,
            Int32 jobId,
            Int32 level,
            Byte[] pBuffer,
            Int32 cbBuf,
            out int cbNeeded);

        [DllImport("winspool.drv", SetLastError = true)]
        internal static extern bool ClosePrinter(IntPtr hPrinter);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class JobInfo1
        {
            public Int32 JobId;
            public string pPrinterName;
            public string pMachineName;
            public string pUserName;
            public string pDocument;
            public string pDatatype;
            public string pStatus;
            public Int32 Status;
            public Int32 Priority;
            public Int32 Position;
            public Int32 TotalPages;
            public Int32 PagesPrinted;
            /// <summary>
            /// Eight 16-bit values matching the Win32 SYSTEMTIME layout for the job's submission
            /// time.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt16[] Submitted;
        }
    }
}
