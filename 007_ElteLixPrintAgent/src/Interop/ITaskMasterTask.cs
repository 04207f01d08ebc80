/*
 * Imports an existing COM dispatch interface for one hosted task, exposing its program identifier,
 * running state, and start and stop calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("6286705A-50C7-428B-B818-599DC10988E9")]
    public interface ITaskMasterTask
    {
        /// <summary>
        /// DispId numbers must match the COM server's own numbering.
        /// </summary>
        [DispId(2)]
        string ProgID { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(3)]
        bool IsRunning { get; }

        [DispId(6)]
        void Start();

        [DispId(7)]
        void Stop();
    }
}
