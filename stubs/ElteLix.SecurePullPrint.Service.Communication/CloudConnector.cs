// Stand-in for ElteLix.SecurePullPrint.Service.Communication.CloudConnector (maker's library, not in the
// repository): the cloud's WebSocket link, a server that commands this machine, is not rebuilt. The stand-in takes
// what "the server" has to say from one file under the temp folder (the customer's settings as JSON) and hands
// them to the settings manager when it starts.
using System;
using System.IO;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.JobManager;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    public class CloudConnector : ICloudConnector
    {
        private readonly ISettingsManager _settingsManager;
        private readonly ISeverNotifyBackoffEvent _backoffEvent;

        public CloudConnector(string webSocketUri, bool bypassServerCertificateCheck, bool isPrintServer,
            IWebProxyProvider webProxyProvider, ISettingsManager settingsManager, IJobManager jobManager,
            IClientSiteService clientSiteService, ISeverNotifyBackoffEvent serverNotifyBackoffEvent,
            ISecurePullPrintIdentity sppIdentity)
        {
            ServerUri = new Uri(webSocketUri ?? throw new ArgumentNullException(nameof(webSocketUri)));
            IsPrintServer = isPrintServer;
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _backoffEvent = serverNotifyBackoffEvent;
            CustomerId = sppIdentity?.CustomerId ?? Guid.Empty;
        }

        public static string ServerStateFile { get; set; } = Path.Combine(Path.GetTempPath(), "SecurePullPrint.CloudSettings.json");

        public Uri ServerUri { get; }

        public bool IsPrintServer { get; }

        public Guid CustomerId { get; }

        public bool IsConnected { get; private set; }

        public void Start()
        {
            if (_backoffEvent?.IsBackingOff == true)
            {
                Logger.Log($"[CloudConnector.Start] Server asked to back off; not connecting to {ServerUri}.");
                return;
            }

            IsConnected = true;
            Logger.Log($"[CloudConnector.Start] Connected to {ServerUri} (customer {CustomerId}).");
            if (File.Exists(ServerStateFile) && _settingsManager is SettingsManager settingsManager)
            {
                settingsManager.Apply(JsonConvert.DeserializeObject<ServiceSettings>(File.ReadAllText(ServerStateFile)));
            }
        }

        public void Stop()
        {
            if (IsConnected)
            {
                Logger.Log($"[CloudConnector.Stop] Disconnected from {ServerUri}.");
            }
            IsConnected = false;
        }

        public void Dispose() => Stop();
    }
}
