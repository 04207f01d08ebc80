using System;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// For the printer manager.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("C80C18ED-A60C-429D-AE01-EB26F599993D")]
    public interface IDeviceMonitorService
    {
        /// <summary>
        /// Starts monitoring the specified job (triggered from the Printer manager).
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <param name="jobGuid">The job unique identifier.</param>
        [DispId(1)]
        void StartMonitoringJob([MarshalAs(UnmanagedType.BStr)] string printerName, [MarshalAs(UnmanagedType.BStr)] string jobGuid);
    }
}
