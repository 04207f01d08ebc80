/*
 * Wraps Windows Installer for the service. P/Invoke calls into msi.dll look up a product code from
 * an upgrade code and read product properties. Uninstalling runs msiexec.exe silently as a child
 * process. WaitForMsiIdleAsync polls IsMsiInstallerRunning once a second, so a caller can hold off
 * until the installer's global mutex is gone. All members are static and keep no state between
 * calls.
 */
using ElteLix.SecurePullPrint.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace SecurePullPrint.Service.Windows
{
    internal static class MsiHelper
    {
        // For details https://learn.microsoft.com/en-us/windows/win32/msi/error-codes
        private enum MSI_ERROR : int
        {
            /// <summary>
            /// These are Win32 return codes of the msi.dll functions; ret is only compared with
            /// ERROR_SUCCESS, and when logged a listed value prints as its name while any other
            /// prints as its number.
            /// </summary>
            ERROR_SUCCESS = 0,
            ERROR_MORE_DATA = 234,
            ERROR_NO_MORE_ITEMS = 259,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_BAD_CONFIGURATION = 1610,
        }

        #region PInvoke
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern MSI_ERROR MsiOpenProductW(string productCode, ref IntPtr handle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern MSI_ERROR MsiCloseHandle(IntPtr handle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern MSI_ERROR MsiEnumRelatedProductsW(string lpUpgradeCode, Int32 dwReserved, Int32 iProductIndex, char[] buffer39Chars);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern MSI_ERROR MsiGetProductPropertyW(IntPtr handle, string property, [Out] char[] buffer, ref int bufferLength);
        #endregion

        /// <summary>
        /// Returns true as soon as the mutex is absent, and false once timeout has elapsed or the
        /// token is cancelled. A zero timeout returns false without checking at all. The one-second
        /// delay doesn't take the token, so a cancel is seen at the next loop check, up to a second
        /// later.
        /// </summary>
        public static async Task<bool> WaitForMsiIdleAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            DateTime start = DateTime.Now;
            while (DateTime.Now < start + timeout && !cancellationToken.IsCancellationRequested)
            {
                if (!IsMsiInstallerRunning())
                {
                    return true;
                }
                await Task.Delay(1000);
            }

            Logger.Log($"[{nameof(MsiHelper)}.{nameof(WaitForMsiIdleAsync)}] Timed out in {timeout}");
            return false;
        }

        public static bool IsMsiInstallerRunning()
        {
            // Only whether the named mutex exists is checked; it is opened and closed at once,
            // never acquired.
            if (Mutex.TryOpenExisting("Global\\_MSIExecute", out var mutex))
            {
                mutex.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Index 0 asks only for the first product registered under the upgrade code, so with
        /// several related products only one is returned; when there are none the call fails and
        /// null comes back.
        /// </summary>
        public static string GetProductFromUpgradeCode(string upgradeCode)
        {
            char[] buf = new char[39];   // Refer to MsiEnumRelatedProductsW docs for size. This size is including \0.
            var ret = MsiEnumRelatedProductsW(upgradeCode, 0, 0, buf);
            if (ret == MSI_ERROR.ERROR_SUCCESS)
            {
                return new string(buf, 0, buf.Length - 1);  //except last \0
            }
            Logger.Log($"[{nameof(MsiHelper)}.{nameof(GetProductFromUpgradeCode)}] Return null. msi code:{ret}");
            return null;
        }

        public static System.Collections.Generic.IReadOnlyDictionary<string, string> GetProductProperty(string productCode, params string[] propertyNames)
        {
            var dic = new System.Collections.Generic.Dictionary<string, string>();

            // The handle starts as zero, so the finally block closes it only when MsiOpenProductW
            // filled it in.
            IntPtr handle = new IntPtr();
            try
            {
                // A product that can't be opened gives an empty dictionary rather than an
                // exception.
                var ret = MsiOpenProductW(productCode, ref handle);
                if (ret != MSI_ERROR.ERROR_SUCCESS)
                {
                    return dic;
                }

                char[] buf = new char[512];
                foreach (var p in propertyNames)
                {
                    // cap is reset for every property because the call overwrites it with the
                    // length written, not counting the terminating null, e.g. 5 for a
                    // five-character value.
                    int cap = buf.Length;
                    ret = MsiGetProductPropertyW(handle, p, buf, ref cap);
                    // Any non-success return, such as for a value longer than 511 characters,
                    // leaves that property out, so callers must expect missing keys.
                    if (ret == MSI_ERROR.ERROR_SUCCESS)
                    {
                        dic[p] = new string(buf, 0, cap).TrimEnd('\0');   //Strip the last '\0';
                    }
                }
            }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    MsiCloseHandle(handle);
                }
            }
            return dic;
        }

        public static bool UninstallProduct(string productCode, int timeoutMs = 1000 * 600 /*10 minutes*/)
        {
            //The return code gets to be accurate only when UI level is set to NONE. (e.g. when called through CLR, /q or /qn). https://learn.microsoft.com/en-us/windows/win32/msi/error-codes
            //For all the error codede, please see https://learn.microsoft.com/en-us/windows/win32/msi/error-codes
            Logger.Log($"[{nameof(MsiHelper)}.{nameof(UninstallProduct)}] Uninstalling with product code:'" + productCode + "'");

            // Only a string that parses as a GUID, with or without braces, goes into the msiexec
            // command line; anything else returns false without starting a process.
            if (!Guid.TryParse(productCode, out _))
            {
                Logger.Log($"[{nameof(MsiHelper)}.{nameof(UninstallProduct)}] Invalid product code.");
                return false;
            }

            var sys = Environment.GetFolderPath(Environment.SpecialFolder.System);
            var msiexecFile = Path.Combine(sys, "msiexec.exe");

            var sw = Stopwatch.StartNew();
            // /x uninstalls the product and /qn runs it with no UI, so no dialog can hold up the
            // wait below.
            using (var p = Process.Start(msiexecFile, "/x " + productCode + " /qn") ?? throw new InvalidOperationException("null process"))
            {
                // The default 600000 ms shows as 600 seconds in the message; a timeout throws
                // instead of returning false, so callers see it apart from a failed uninstall.
                if (!p.WaitForExit(timeoutMs))
                {
                    string strError = $"msiexec timed out in {timeoutMs / 1000} seconds";
                    Logger.Log($"[{nameof(MsiHelper)}.{nameof(UninstallProduct)}] " + strError);
                    throw new TimeoutException(strError);
                }

                string result;
                switch (p.ExitCode)
                {
                    case 0:
                        result = "success";
                        break;
                    case 1641:
                        result = "rebootInitiated"; //"The reboot is initiated by the installer."
                        break;
                    case 3010:
                        result = "rebootRequired"; //"The installer requires a reboot to complete the installation."
                        break;
                    default:
                        result = $"Failed with status code {p.ExitCode}";
                        break;
                }
                Logger.Log($"[{nameof(MsiHelper)}.{nameof(UninstallProduct)}] Result:{result}. Elapsed:{sw.Elapsed}");
                // The two reboot codes count as success together with 0, since the removal either
                // finished or completes on restart.
                return p.ExitCode == 0 || p.ExitCode == 1641 || p.ExitCode == 3010;
            }
        }
    }
}
