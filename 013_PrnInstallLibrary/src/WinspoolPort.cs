using System;
using System.Runtime.InteropServices;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Adds ports through the port monitors' XcvData interface: Standard TCP/IP ports and the local "NUL:" port.
    /// </summary>
    public class WinspoolPort
    {
        #region DLLImports

        [DllImport("winspool.drv", EntryPoint = "XcvDataW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool XcvData(IntPtr hXcv, string pszDataName, IntPtr pInputData, int cbInputData,
            IntPtr pOutputData, int cbOutputData, out int pcbOutputNeeded, out int pdwStatus);

        [StructLayout(LayoutKind.Sequential)]
        private struct CONFIG_INFO_DATA_1
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] Reserved;
            public uint dwVersion;
        }

        private const int SERVER_ACCESS_ADMINISTER = 0x00000001;
        private const int ERROR_ALREADY_EXISTS = 183;
        private const string TcpMonitor = ",XcvMonitor Standard TCP/IP Port";
        private const string LocalMonitor = ",XcvMonitor Local Port";
        #endregion

        /// <summary>
        /// Creates the Standard TCP/IP port, or reconfigures it when a port of that name exists.
        /// </summary>
        public static void AddTcpPort(PORT_DATA_1 portData)
        {
            Logger.Log($"[{nameof(WinspoolPort)}.{nameof(AddTcpPort)}] Port '{portData.sztPortName}' address '{portData.sztHostAddress}' port number {portData.dwPortNumber}");
            portData.dwVersion = 1;
            portData.cbSize = (uint)Marshal.SizeOf<PORT_DATA_1>();
            var input = Marshal.AllocHGlobal((int)portData.cbSize);
            try
            {
                Marshal.StructureToPtr(portData, input, false);
                var status = Xcv(TcpMonitor, "AddPort", input, (int)portData.cbSize, IntPtr.Zero, 0);
                if (status == ERROR_ALREADY_EXISTS) status = Xcv(TcpMonitor, "ConfigPort", input, (int)portData.cbSize, IntPtr.Zero, 0);
                Helper.EnsureSuccess(status);
            }
            finally
            {
                Marshal.DestroyStructure<PORT_DATA_1>(input);
                Marshal.FreeHGlobal(input);
            }
        }

        /// <summary>
        /// Adds the local port "NUL:" (jobs are discarded), unless it exists.
        /// </summary>
        public static void AddNulPort()
        {
            Logger.Log($"[{nameof(WinspoolPort)}.{nameof(AddNulPort)}] Add port 'NUL:'");
            var input = Marshal.StringToHGlobalUni("NUL:");
            try
            {
                var status = Xcv(LocalMonitor, "AddPort", input, ("NUL:".Length + 1) * 2, IntPtr.Zero, 0);
                if (status != ERROR_ALREADY_EXISTS) Helper.EnsureSuccess(status);
            }
            finally
            {
                Marshal.FreeHGlobal(input);
            }
        }

        /// <summary>
        /// Configuration of a Standard TCP/IP port; empty (no port name) for a port of another kind.
        /// </summary>
        internal static PORT_DATA_1 GetTcpPortData(string portName)
        {
            var configInfo = new CONFIG_INFO_DATA_1 { Reserved = new byte[128], dwVersion = 1 };
            var input = Marshal.AllocHGlobal(Marshal.SizeOf<CONFIG_INFO_DATA_1>());
            var outputSize = Marshal.SizeOf<PORT_DATA_1>();
            var output = Marshal.AllocHGlobal(outputSize);
            try
            {
                Marshal.StructureToPtr(configInfo, input, false);
                int status;
                try
                {
                    status = Xcv(",XcvPort " + portName, "GetConfigInfo", input, Marshal.SizeOf<CONFIG_INFO_DATA_1>(), output, outputSize);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    return default;
                }
                return status == 0 ? Marshal.PtrToStructure<PORT_DATA_1>(output) : default;
            }
            finally
            {
                Marshal.FreeHGlobal(input);
                Marshal.FreeHGlobal(output);
            }
        }

        /// <summary>
        /// Runs one XcvData command on the monitor or port and returns the command's status.
        /// </summary>
        private static int Xcv(string xcvName, string command, IntPtr input, int inputSize, IntPtr output, int outputSize)
        {
            var defaults = new PRINTER_DEFAULTS { DesiredAccess = SERVER_ACCESS_ADMINISTER };
            Helper.EnsureTrue(WinspoolPrinter.OpenPrinter(xcvName, out var hXcv, ref defaults));
            try
            {
                Helper.EnsureTrue(XcvData(hXcv, command, input, inputSize, output, outputSize, out _, out var status));
                return status;
            }
            finally
            {
                WinspoolPrinter.ClosePrinter(hXcv);
            }
        }
    }
}
