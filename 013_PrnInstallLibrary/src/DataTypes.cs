/*
 * Declares the contracts and native interop types that the printer install library shares, and
 * runs no logic of its own. IPrnFactory builds Queue and Driver objects either from config files
 * or from what the system has installed. IPrnInstaller installs, updates, exports and lists
 * drivers and queues. IDriverSpecificOperations moves extra folders and registry data tied to a
 * particular driver. The structs mirror spooler records so they can be marshalled to and from
 * winspool calls, and the enums give names to the numeric codes those records use.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Evritro.Mps.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Core;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Export and import take matching shapes, so one side's output can be handed straight to the
    /// other. ListAdditionalFolders yields the same string sequence that both folder methods
    /// accept. ExportAdditionalRegistryKeys returns a name-to-bytes map of the same type that
    /// ImportAdditionalRegistryKeys consumes.
    /// </summary>
    public interface IDriverSpecificOperations
    {
        IEnumerable<string> ListAdditionalFolders();
        void ExportAdditionalFolders(string dst, IEnumerable<string> additionalFolders);
        void ImportAdditionalFolders(string src, IEnumerable<string> additionalFolders);
        IDictionary<string, byte[]> ExportAdditionalRegistryKeys();
        void ImportAdditionalRegistryKeys(IDictionary<string, byte[]> keys);
    }

    public interface IPrnInstaller
    {
        void InstallDriver(string packagePath);
        void InstallQueue(string queueName, PortSpec portSpec, string driverName);
        void InstallQueueWithConfig(string queueName, string configPath, PortSpec portSpec);
        /// <summary>
        /// portSpec and driverName default to null, so a caller may name only the queue and supply
        /// just the arguments it has.
        /// </summary>
        void UpdateQueue(string queueName, PortSpec portSpec = null, string driverName = null);
        void UpdateQueueWithConfig(string queueName, string configPath, PortSpec portSpec = null);
        void ClearQueueUserPreferences(string queueName);
        void SaveDriver(string driverName, string outputPath);
        void SaveQueueConfig(string queueName, string outputPath, string userAccountName);
        IEnumerable<DriverInfo> ListDrivers();
        IEnumerable<string> ListQueues();
        string GetQueueDriverName(string queueName);
    }
    /// <summary>
    /// FromConfigPath is overloaded by argument count: with a queue name it builds a Queue, and
    /// with only a path it builds a Driver.
    /// </summary>
    public interface IPrnFactory
    {
        Queue FromConfigPath(string queueName, string configPath);
        Queue CreateDefaultQueue(string queueName, PortSpec portSpec, string driverName);
        Driver FromConfigPath(string configPath);
        Driver FromSystemInstalledDrivers(string driverName);
        Queue FromSystemInstalledQueues(string queueName);
    }

    /// <summary>
    /// The short backing type of these three enums matches the 16-bit size of the device mode
    /// orientation, duplex and color fields.
    /// </summary>
    public enum DMOrientation : short
    {
        DMORIENT_PORTRAIT = 1,
        DMORIENT_LANDSCAPE = 2
    }

    public enum DMDuplex : short
    {
        DMDUP_SIMPLEX = 1,
        DMDUP_VERTICAL = 2,
        DMDUP_HORIZONTAL = 3
    }

    public enum DMColor : short
    {
        DMCOLOR_MONOCHROME = 1,
        DMCOLOR_COLOR = 2
    }

    // Required for GetPrinter spooler API.
    // https://www.pinvoke.net/default.aspx/winspool.driverinfo1
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DRIVER_INFO_3
    {
        /// <summary>
        /// Field order and types must follow the native DRIVER_INFO_3 layout exactly. Sequential
        /// layout places each field at the offset the spooler writes, so adding, removing or
        /// reordering a field shifts every later one.
        /// </summary>
        public uint cVersion;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pEnvironment;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDriverPath;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDataFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pConfigFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pHelpFile;
        /// <summary>
        /// Kept as a raw pointer because the native field is a run of null-terminated strings ended
        /// by an empty one; LPWStr marshalling would stop after the first name.
        /// </summary>
        public IntPtr pDependentFiles;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pMonitorName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDefaultDataType;
    }

    // Required for GetPrinter spooler API.
    // https://docs.microsoft.com/en-us/windows/win32/api/winspool/ns-winspool-driver_info_8a
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DRIVER_INFO_8
    {
        /// <summary>
        /// Starts with the same ten fields as DRIVER_INFO_3 in the same order, then adds the
        /// level-8 fields; the layout must still match the native record field for field.
        /// </summary>
        public uint cVersion;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pEnvironment;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDriverPath;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDataFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pConfigFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pHelpFile;
        public IntPtr pDependentFiles;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pMonitorName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDefaultDataType;
        /// <summary>
        /// Multi-string field, held as a pointer for the same reason as pDependentFiles.
        /// </summary>
        public IntPtr pszzPreviousNames;
        public FileTime ftDriverDate;
        public Int64 dwlDriverVersion;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszMfgName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszOEMUrl;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszHardwareID;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszProvider;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszPrintProcessor;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszVendorSetup;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszzColorProfiles;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszInfPath;
        /// <summary>
        /// Typed as the PrinterDriverAttributes flags enum, so the bits can be tested by name
        /// instead of as raw numbers.
        /// </summary>
        public PrinterDriverAttributes dwPrinterDriverAttributes;
        public IntPtr pszzCoreDriverDependencies;
        public Int64 ftMinInboxDriverVerDate;
        public Int64 dwlMinInboxDriverVerVersion;
    }

    /// <summary>
    /// Unknown is 0, the default of any unassigned DriverType field, so a value that was never set
    /// reads as Unknown.
    /// </summary>
    public enum DriverType
    {
        Unknown = 0,
        V3 = 1,
        V4 = 2
    }

    // Required for AddMonitor API.
    // https://www.pinvoke.net/default.aspx/Structures/MONITOR_INFO_2.html
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MONITOR_INFO_2
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pEnvironment;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDllName;
    }

    // Required for OpenPrinter API.
    // https://www.pinvoke.net/default.aspx/Structures/PrinterDefaults.html
    public struct PRINTER_DEFAULTS
    {
        /// <summary>
        /// A new PRINTER_DEFAULTS has pDevMode as IntPtr.Zero and DesiredAccess as 0, so the caller
        /// must set the fields it needs.
        /// </summary>
        public string pDatatype;
        public IntPtr pDevMode;
        public int DesiredAccess;
    }

    // Required for GetPrinter API.
    // https://www.pinvoke.net/default.aspx/Enums/Attributes.html
    [Flags]
    public enum PrinterAttributes
    {
        /// <summary>
        /// Each value is a single bit, so attributes combine with | and are tested with &amp;; for
        /// example, SHARED | LOCAL is 0x48.
        /// </summary>
        QUEUED = 0x00000001,
        DIRECT = 0x00000002,
        DEFAULT = 0x00000004,
        SHARED = 0x00000008,
        NETWORK = 0x00000010,
        HIDDEN = 0x00000020,
        LOCAL = 0x00000040,
        ENABLE_DEVQ = 0x00000080,
        KEEPPRINTEDJOBS = 0x00000100,
        DO_COMPLETE_FIRST = 0x00000200,
        WORK_OFFLINE = 0x00000400,
        ENABLE_BIDI = 0x00000800,
        RAW_ONLY = 0x00001000,
        PUBLISHED = 0x00002000,
        FAX = 0x00004000,
        TERMINAL_SERVER = 0x00008000,
        PUSHED_USER = 0x00020000,
        PUSHED_MACHINE = 0x00040000,
        MACHINE = 0x00080000,
        FRIENDLY_NAME = 0x00100000,
    }

    // Required for PrinterDriverAttributes.
    // https://www.pinvoke.net/default.aspx/Enums/PrinterDriverAttributes.html
    [Flags]
    public enum PrinterDriverAttributes
    {
        PACKAGE_AWARE = 0x00000001,
        XPS = 0x00000002,
        SANDBOX_ENABLED = 0x00000004,
        CLASS = 0x00000008,
        DRIVER_DERIVED = 0x00000010,
        NOT_SHAREABLE = 0x00000020,
        CATEGORY_FAX = 0x00000040,
        CATEGORY_FILE = 0x00000080,
        CATEGORY_VIRTUAL = 0x00000100,
        CATEGORY_SERVICE = 0x00000200,
        SOFT_RESET_REQUIRED = 0x00000400
    }

    // Required for EnumPorts API.
    // https://www.pinvoke.net/default.aspx/Enums/portStatus.html
    [Flags]
    public enum PortType : int
    {
        /// <summary>
        /// Bit flags describing a port; a port that supports both directions reports write | read,
        /// which is 0x3.
        /// </summary>
        write = 0x00000001,
        read = 0x00000002,
        redirected = 0x00000004,
        net_attached = 0x00000008
    }
}
