using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// The server notifications.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("321F9658-E10B-40A6-BA49-7AA2DC9527C7")]
    public interface IServerNotifications
    {
        /// <summary>
        /// Advises the specified notify identifier.
        /// </summary>
        /// <param name="NotifyId">The notify identifier.</param>
        [DispId(1)]
        void Advise([In] int NotifyId);

        /// <summary>
        /// Unadvises this instance.
        /// </summary>
        [DispId(2)]
        void Unadvise();

        /// <summary>
        /// Notifies the instances.
        /// </summary>
        /// <param name="NotifyId">The notify identifier.</param>
        [DispId(3)]
        void NotifyInstances(int NotifyId);

        /// <summary>
        /// Gets the notify ids.
        /// </summary>
        /// <value>
        /// The notify ids.
        /// </value>
        [DispId(4)]
        int[] NotifyIds { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] get; }
    }
}
