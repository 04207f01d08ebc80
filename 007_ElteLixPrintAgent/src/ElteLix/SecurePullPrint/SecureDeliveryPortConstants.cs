using System.Collections.Concurrent;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Threading;

namespace ElteLix.SecurePullPrint
{
    /// <summary>
    /// Port Constants.
    /// </summary>
    public static class SecureDeliveryPortConstants
    {
        /// <summary>
        /// Registry key for ports.
        /// </summary>
        public const string RegKeySecureDeliveryPort = @"SOFTWARE\ElteLix\PrintAgent\SecureDeliveryPort";

        /// <summary>
        /// The Registry Value for the Job TCP Port (Default: 19801)
        /// </summary>
        public const string RegValueSecureDeliveryPortJobTcpPort = @"JobTcpPort";

        /// <summary>
        /// Secure Delivery Port Name.
        /// </summary>
        public const string SecureDeliveryPortName = "SecureDeliveryPort";

        /// <summary>
        /// Secure Delivery Port Monitor Name.
        /// </summary>
        public const string SecureDeliveryPortMonitorName = "Secure Delivery Port";

        /// <summary>
        /// Secure Delivery Port Monitor file name
        /// </summary>
        public const string SecureDeliverPortMonitorFileName = "SecureDeliveryPort.dll";

        /// <summary>
        /// Secure Delivery Port Description.
        /// </summary>
        public const string SecureDeliveryPortDescription = "Secure Delivery Port";

        /// <summary>
        /// The Secure Delivery Nul: port name.
        /// </summary>
        public const string SecureDeliveryNulPortName = "NUL:";
    }
}
