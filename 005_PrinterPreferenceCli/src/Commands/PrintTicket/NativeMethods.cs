/*
 * Wraps the Windows Print Ticket API so a caller can run one operation against an open print
 * ticket provider for a named printer. InvokeCustomAction first queries the highest supported
 * schema version and opens a provider at that version. It then passes the provider handle to the
 * caller's function and closes the provider, checking each step's HRESULT in turn.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace PrinterPreferenceCli.Commands.PrintTicket
{
    internal static class NativeMethods
    {
        [DllImport("Prntvpt", CharSet = CharSet.Unicode)]
        private static extern int PTQuerySchemaVersionSupport(string pszPrinterName, out int pMaxVersion);

        [DllImport("Prntvpt", CharSet = CharSet.Unicode)]
        private static extern int PTOpenProviderEx(string pszPrinterName, int dwMaxVersion, int dwPrefVersion,
            out IntPtr phProvider, out int pUsedVersion);

        [DllImport("Prntvpt", CharSet = CharSet.Unicode)]
        private static extern int PTCloseProvider(IntPtr hProvider);

        [DllImport("Prntvpt", CharSet = CharSet.Unicode)]
        public static extern int PTGetPrintDeviceCapabilities(
            IntPtr hProvider,
            IStream pPrintTicket,
            IStream pDeviceCapabilities,
            [MarshalAs(UnmanagedType.BStr)] out string pbstrErrorMessage);

        public static void InvokeCustomAction(string queueName, Func<IntPtr, int> customAction)
        {
            void EnsureSucceeded(int hr)
            {
                // A negative HRESULT signals failure, so the first failing step throws a
                // Win32Exception carrying that code, and the later steps are skipped.
                if (hr < 0)
                {
                    throw new Win32Exception(hr);
                }
            }

            EnsureSucceeded(PTQuerySchemaVersionSupport(queueName, out var maxVersion));
            // The same maximum version serves as both the limit and the preferred version, so the
            // provider uses the newest schema the printer reports.
            EnsureSucceeded(PTOpenProviderEx(queueName, maxVersion, maxVersion, out var ptrProvider, out _));
            EnsureSucceeded(customAction(ptrProvider));
            EnsureSucceeded(PTCloseProvider(ptrProvider));
        }
    }
}
