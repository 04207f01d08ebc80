using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Reads, adds, updates and deletes print queues through the spooler API (winspool.drv).
    /// </summary>
    public class WinspoolPrinter
    {
        #region DLLImports

        //Opens a handle to a printer, a port monitor (",XcvMonitor name") or a port (",XcvPort name").
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        internal static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool GetPrinter(IntPtr hPrinter, int level, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

        [DllImport("winspool.drv", EntryPoint = "SetPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SetPrinter(IntPtr hPrinter, int level, ref PRINTER_INFO_2 pPrinter, int command);

        [DllImport("winspool.drv", EntryPoint = "AddPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr AddPrinter(string pName, int level, ref PRINTER_INFO_2 pPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool DeletePrinter(IntPtr hPrinter);

        private const int PRINTER_ACCESS_USE = 0x00000008;
        private const int PRINTER_ALL_ACCESS = 0x000F000C;
        private const int ERROR_INVALID_PRINTER_NAME = 1801;
        #endregion

        /// <summary>
        /// The installed queue with its settings, driver settings, TCP/IP port data and device settings; null when no
        /// queue of that name exists.
        /// </summary>
        public static Queue GetQueue(string queueName)
        {
            var hPrinter = Open(queueName, PRINTER_ACCESS_USE);
            if (hPrinter == IntPtr.Zero) return null;
            try
            {
                GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out var needed);
                if (needed == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
                var buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    Helper.EnsureTrue(GetPrinter(hPrinter, 2, buffer, needed, out needed));
                    var printerInfo2 = Marshal.PtrToStructure<PRINTER_INFO_2>(buffer);
                    var queue = new Queue { Name = printerInfo2.pPrinterName, DriverName = printerInfo2.pDriverName };
                    if (printerInfo2.pDevMode != IntPtr.Zero)
                    {
                        var devMode = Marshal.PtrToStructure<DEVMODE>(printerInfo2.pDevMode);
                        queue.DevMode = devMode;
                        if (devMode.dmDriverExtra > 0)
                        {
                            var devModeExtra = new byte[devMode.dmDriverExtra];
                            Marshal.Copy(printerInfo2.pDevMode + devMode.dmSize, devModeExtra, 0, devModeExtra.Length);
                            queue.DevModeExtra = devModeExtra;
                        }
                    }
                    printerInfo2.pDevMode = printerInfo2.pSecurityDescriptor = IntPtr.Zero;
                    queue.PrinterInfo2 = printerInfo2;
                    queue.PortData = WinspoolPort.GetTcpPortData(printerInfo2.pPortName);
                    queue.DeviceSettingRegistry = Helper.ExportRegistry(RegistryHive.LocalMachine, new[] { DeviceSettingKey(printerInfo2.pPrinterName) });
                    return queue;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// Adds the queue, or updates it when a queue of that name exists. A DEVMODE with no size leaves the driver's
        /// defaults in place.
        /// </summary>
        public static void AddOrUpdateQueue(PRINTER_INFO_2 printerInfo2, DEVMODE devMode, byte[] devModeExtra)
        {
            Logger.Log($"[{nameof(WinspoolPrinter)}.{nameof(AddOrUpdateQueue)}] Queue '{printerInfo2.pPrinterName}', driver '{printerInfo2.pDriverName}', port '{printerInfo2.pPortName}'");
            var devModeBuffer = IntPtr.Zero;
            try
            {
                if (devMode.dmSize != 0)
                {
                    var extraLength = devModeExtra?.Length ?? 0;
                    devMode.dmDriverExtra = (ushort)extraLength;
                    var publicSize = Math.Max((int)devMode.dmSize, Marshal.SizeOf<DEVMODE>());
                    devModeBuffer = Marshal.AllocHGlobal(publicSize + extraLength);
                    Marshal.StructureToPtr(devMode, devModeBuffer, false);
                    if (extraLength > 0) Marshal.Copy(devModeExtra, 0, devModeBuffer + devMode.dmSize, extraLength);
                }
                printerInfo2.pDevMode = devModeBuffer;
                printerInfo2.pSecurityDescriptor = IntPtr.Zero;

                var hPrinter = Open(printerInfo2.pPrinterName, PRINTER_ALL_ACCESS);
                if (hPrinter == IntPtr.Zero)
                {
                    hPrinter = AddPrinter(null, 2, ref printerInfo2);
                    if (hPrinter == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
                    ClosePrinter(hPrinter);
                    return;
                }
                try
                {
                    Helper.EnsureTrue(SetPrinter(hPrinter, 2, ref printerInfo2, 0));
                }
                finally
                {
                    ClosePrinter(hPrinter);
                }
            }
            finally
            {
                if (devModeBuffer != IntPtr.Zero)
                {
                    Marshal.DestroyStructure<DEVMODE>(devModeBuffer);
                    Marshal.FreeHGlobal(devModeBuffer);
                }
            }
        }

        public static void DeleteQueue(string queueName)
        {
            Logger.Log($"[{nameof(WinspoolPrinter)}.{nameof(DeleteQueue)}] Delete queue '{queueName}'");
            var hPrinter = Open(queueName, PRINTER_ALL_ACCESS);
            if (hPrinter == IntPtr.Zero) return;
            try
            {
                Helper.EnsureTrue(DeletePrinter(hPrinter));
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }

        internal static string DeviceSettingKey(string queueName) => $@"SYSTEM\CurrentControlSet\Control\Print\Printers\{queueName}\PrinterDriverData";

        /// <summary>
        /// Handle of the named printer, or zero when no such printer exists.
        /// </summary>
        private static IntPtr Open(string queueName, int desiredAccess)
        {
            var defaults = new PRINTER_DEFAULTS { DesiredAccess = desiredAccess };
            if (OpenPrinter(queueName, out var hPrinter, ref defaults)) return hPrinter;
            var error = Marshal.GetLastWin32Error();
            if (error == ERROR_INVALID_PRINTER_NAME) return IntPtr.Zero;
            throw new Win32Exception(error);
        }
    }
}
