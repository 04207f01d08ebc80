/*
 * Gives the CloudConnectorFactory reflection scan an ICloudConnectorProvider to find. Its implicit
 * parameterless constructor lets Activator.CreateInstance build it even though the class is
 * internal.
 */
using ElteLix.SecurePullPrint.Service.Communication;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.JobManager;

namespace ElteLix.SecurePullPrint.Service
{
    internal class NetFrameWorkCloudConnectorProvider : ICloudConnectorProvider
    {
        public ICloudConnector Create(
           string webSocketUri,
           bool bypassServerCertificateCheck,
           bool isPrintServer,
           IWebProxyProvider webProxyProvider,
           ISettingsManager settingsManager,
           IJobManager jobManager,
           IClientSiteService clientSiteService,
           ISeverNotifyBackoffEvent serverNotifyBackoffEvent,
           ISecurePullPrintIdentity sppIdentity
           )
        { 
            // Each argument goes to the CloudConnector constructor unchanged and in the same
            // order, with no checks or defaults. Any handling of null or invalid values is left to
            // CloudConnector.
            return new CloudConnector(webSocketUri,
                bypassServerCertificateCheck,
                isPrintServer,
                webProxyProvider,
                settingsManager,
                jobManager,
                clientSiteService,
                serverNotifyBackoffEvent,   
                sppIdentity
            );
        }
    }
}
