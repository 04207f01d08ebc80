/*
 * Declares COM interfaces marked dispatchable, so managed calls on them go through IDispatch using
 * each member's DispId. Those ids and the interface GUIDs have to match what the COM server
 * registers, or calls fail at run time. ITaskMasterController is the only one tied to a coclass,
 * so it is the one that can be created directly. GetHostedTask, CreateEventServer and
 * SettingsManager return ITaskMasterTask, IServerNotifications and ISettings from it.
 * IDeviceMonitorService stands apart and takes a printer name and a job GUID as BSTR strings.
 */
using System;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent
{
    namespace Interop
    {
        [ComImport]
        [Guid("CB0A392D-F05E-48DA-BF33-1936D2CB77A5")]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        public interface ISettings
        {
            [DispId(1)]
            string CacheLocation
            {
                set;
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }

            /// <summary>
            /// The setting id goes across as an unsigned 32-bit value, and the result comes back as
            /// a BSTR that is converted to a managed string.
            /// </summary>
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string ReadSettings(uint SettingId);
        }

        [ComImport]
        [Guid("321F9658-E10B-40A6-BA49-7AA2DC9527C7")]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        public interface IServerNotifications
        {
            [DispId(1)]
            void Advise([In] int NotifyId);

            [DispId(2)]
            void Unadvise();

            [DispId(3)]
            void NotifyInstances(int NotifyId);

            [DispId(4)]
            int[] NotifyIds
            {
                // The server returns a SAFEARRAY of VT_I4 elements, which the marshaler turns into
                // a managed int array.
                [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)]
                get;
            }
        }

        [ComImport]
        [Guid("6286705A-50C7-428B-B818-599DC10988E9")]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        public interface ITaskMasterTask
        {
            [DispId(2)]
            string ProgID
            {
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }

            [DispId(3)]
            bool IsRunning
            {
                get;
            }

            [DispId(6)]
            void Start();

            [DispId(7)]
            void Stop();
        }

        [ComImport]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        [Guid("BA573264-5C48-4E3F-8E6C-ED7BDC18C503")]
        [CoClass(typeof(TaskMasterControllerClass))]
        public interface ITaskMasterController
        {
            [DispId(7)]
            void StartAllTasks();

            [DispId(8)]
            void StopAllTasks();

            [DispId(10)]
            void LoadAllTasks();

            [DispId(11)]
            void UnloadAllTasks();

            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(13)]
            ITaskMasterTask GetHostedTask(string TaskProgID);

            [DispId(17)]
            [return: MarshalAs(UnmanagedType.Interface)]
            IServerNotifications CreateEventServer();

            [DispId(18)]
            ISettings SettingsManager
            {
                get;
            }

            [DispId(19)]
            uint ProcessId
            {
                get;
            }
        }

        [ComImport]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        [Guid("C80C18ED-A60C-429D-AE01-EB26F599993D")]
        public interface IDeviceMonitorService
        {
            [DispId(1)]
            void StartMonitoringJob([MarshalAs(UnmanagedType.BStr)] string printerName, [MarshalAs(UnmanagedType.BStr)] string jobGuid);
        }
    }
}
