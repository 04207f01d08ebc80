using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.JobManager;
using ElteLix.SecurePullPrint.Service.Communication;
using Xunit;

namespace ElteLix.SecurePullPrint.Service.Tests
{
    public class CloudConnectorFactoryTests
    {
        [Fact]
        public void FindsTheAssemblysProviderAndCreatesTheConnector()
        {
            var provider = CloudConnectorFactory.CloudConnectorProvider;
            Assert.Equal("NetFrameWorkCloudConnectorProvider", provider?.GetType().Name);

            using var connector = provider.Create("wss://cloud.example.com:7777/CloudConnector", false, false, null,
                new SettingsManager(), new JobManager.JobManager(), new ClientSiteService(), new SeverNotifyBackoffEvent(), SecurePullPrintIdentity.Current);
            Assert.Equal("wss://cloud.example.com:7777/CloudConnector", ((CloudConnector)connector).ServerUri.AbsoluteUri);
        }
    }
}
