/*
 * Sets out how a platform-specific connector is built: CloudConnectorFactory finds an
 * implementation of this interface by reflection. Callers give Create the WebSocket URI, the
 * certificate-check and print-server flags, and every service the connector works with.
 */
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.JobManager;
using ElteLix.SecurePullPrint.Service.Communication;

namespace ElteLix.SecurePullPrint.Service
{
    public interface ICloudConnectorProvider
    {
        /// <summary>
        /// Create a platform specific Cloud connector.
        /// </summary>
        ICloudConnector Create(
           string webSocketUri,
           bool bypassServerCertificateCheck,
           bool isPrintServer,
           IWebProxyProvider webProxyProvider,
           ISettingsManager settingsManager,
           IJobManager jobManager,
           IClientSiteService clientSiteService,
           ISeverNotifyBackoffEvent serverNotifyBackoffEvent,
           ISecurePullPrintIdentity sppIdentity);
    }
}
