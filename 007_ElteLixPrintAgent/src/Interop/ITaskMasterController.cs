using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// The task master to control INterop
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [CoClass(typeof(TaskMasterControllerClass))]
    [Guid("BA573264-5C48-4E3F-8E6C-ED7BDC18C503")]
    public interface ITaskMasterController
    {
        /// <summary>
        /// Starts all the tasks.
        /// </summary>
        [DispId(7)]
        void StartAllTasks();

        /// <summary>
        /// Stops all the tasks.
        /// </summary>
        [DispId(8)]
        void StopAllTasks();

        /// <summary>
        /// Loads all tasks.
        /// </summary>
        [DispId(10)]
        void LoadAllTasks();

        /// <summary>
        /// Unloads all tasks.
        /// </summary>
        [DispId(11)]
        void UnloadAllTasks();

        /// <summary>
        /// Gets the hosted task.
        /// </summary>
        /// <param name="TaskProgID">The task program identifier.</param>
        /// <returns></returns>
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskMasterTask GetHostedTask(string TaskProgID);

        /// <summary>
        /// Creates the event server.
        /// </summary>
        /// <returns></returns>
        [DispId(17)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IServerNotifications CreateEventServer();

        /// <summary>
        /// Gets the settings manager.
        /// </summary>
        /// <value>
        /// The settings manager.
        /// </value>
        [DispId(18)]
        ISettings SettingsManager { get; }

        /// <summary>
        /// Gets the process identifier.
        /// </summary>
        /// <value>
        /// The process identifier.
        /// </value>
        [DispId(19)]
        uint ProcessId { get; }
    }

    /// <summary>
    /// Task master task controller.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("EB328D98-8AFE-4B44-9033-5FB3BE705051")]
    public class TaskMasterControllerClass : ITaskMasterController
    {
        /// <summary>
        /// Starts all tasks
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StartAllTasks();

        /// <summary>
        /// Stops all tasks
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StopAllTasks();

        /// <summary>
        /// Loads all tasks
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void LoadAllTasks();

        /// <summary>
        /// Unloads all tasks
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UnloadAllTasks();

        /// <summary>
        /// Gets the hosted task.
        /// </summary>
        /// <param name="TaskProgID">The task prog identifier.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ITaskMasterTask GetHostedTask([In] [MarshalAs(UnmanagedType.BStr)] string TaskProgID);

        /// <summary>
        /// Creates the event server.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern IServerNotifications CreateEventServer();

        /// <summary>
        /// Gets the settings manager.
        /// </summary>
        /// <value>
        /// The settings manager.
        /// </value>
        public virtual extern ISettings SettingsManager
        {
            // The getter, not the property, carries InternalCall, so the runtime routes the read
            // through COM interop.
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Gets the process identifier.
        /// </summary>
        /// <value>
        /// The process identifier.
        /// </value>
        public virtual extern uint ProcessId
        {
            // As with SettingsManager, the runtime handles this getter through COM interop, so it
            // has no managed body.
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
