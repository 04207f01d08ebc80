using System;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Policy Monitor Notification Service
    /// </summary>
    [Guid("D743F31A-48A1-4B1F-ACA0-F23CE57C5932")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IPolicyNotificationService
    {
        /// <summary>
        /// Sends the policy notification. No response is expected. Call is typically made synchronously.
        /// Client will either be notified via GPO or Logoff by core.
        /// </summary>
        void SendPolicyNotification(string user, string domain, string jobId, string notificationXml, out bool cancel);

        /// <summary>
        /// PM calls SendAuthenticationNotification for authentication policy notifications.
        /// Core Side will wait for the response before proceeding.
        /// </summary>
        void SendAuthenticationNotification(string user, string domain, string jobId, string authenticationXml, out string userSuppliedId, out string password);
    }
}
