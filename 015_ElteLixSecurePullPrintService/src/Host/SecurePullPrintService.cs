using System;
using System.Collections.Generic;
using System.ServiceProcess;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.JobManager;
using ElteLix.SecurePullPrint.Service.Communication;
using ElteLix.SecurePullPrint.Service.OpenId;

namespace ElteLix.SecurePullPrint.Service.Host
{
    /// <summary>
    /// The secure pull print Windows service: loads the OS providers, connects to the cloud, keeps the users'
    /// tokens, answers local programs on the named pipe and takes their jobs, installs the print support app and the
    /// secure queue, and registers the print support app for each user who logs on.
    /// </summary>
    public class SecurePullPrintService : ServiceBase
    {
        public const string Name = "SecurePullPrintService";

        private ICloudConnector _cloudConnector;
        private NamedPipeChannel _namedPipeChannel;
        private JobManager.JobManager _jobManager;

        public SecurePullPrintService()
        {
            ServiceName = Name;
            CanHandleSessionChangeEvent = true;
        }

        public UserTokenManager UserTokenManager { get; private set; }

        protected override void OnStart(string[] args) => StartService();

        protected override void OnStop() => StopService();

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                ServiceLocator.PrintSupportApp.TryRestorePsaRegistration(changeDescription.SessionId, ServiceLocator.Users);
            }
        }

        public void StartService()
        {
            Logger.Log("[SecurePullPrintService] Starting...");
            ProviderLoader.Load(ProviderLoader.ProvidersFolder);
            var registry = ServiceLocator.Registry;
            Logger.IncludeVerbose = registry.LogsIncludeVerbose;
            if (!string.IsNullOrEmpty(registry.FendeNorerName))
            {
                Settings.FendeNorerName = registry.FendeNorerName;
            }

            var settingsManager = new SettingsManager();
            _jobManager = new JobManager.JobManager();
            _namedPipeChannel = OpenLocalService(_jobManager);
            var publicApis = registry.PublicApis ?? new Dictionary<string, string>();
            if (publicApis.TryGetValue("CloudConnector", out var cloudConnectorUri) && CloudConnectorFactory.CloudConnectorProvider != null)
            {
                _cloudConnector = CloudConnectorFactory.CloudConnectorProvider.Create(cloudConnectorUri,
                    !registry.EnforceCertificateValidation,
                    registry.IsPrintServer,
                    new WebProxyProvider(registry.ProxyUrl, registry.ProxyUsername, registry.ProxyPassword, registry.ProxyBypassEnabled),
                    settingsManager,
                    _jobManager,
                    new ClientSiteService(),
                    new SeverNotifyBackoffEvent(),
                    SecurePullPrintIdentity.Current);
                _cloudConnector.Start();
            }
            else
            {
                Logger.LogError("[SecurePullPrintService] No CloudConnector API configured; running without the cloud.");
            }

            var loginApi = publicApis.TryGetValue("LoginApi", out var login) ? new Uri(login) : null;
            UserTokenManager = new UserTokenManager(new UserIdentityManager(), settingsManager,
                new OAuth2Client(loginApi, SecurePullPrintIdentity.Current.CustomerId.ToString()), new CloudApiGateway());

            ServiceLocator.PrintSupportApp.TryInstallPsaApp(registry);
            if (!ServiceLocator.Printers.IsPrintQueueInstalled)
            {
                ServiceLocator.Printers.CreateQueue();
            }
            Logger.Log("[SecurePullPrintService] Started.");
        }

        /// <summary>Starts the job manager's job receiver and opens the named pipe that hands its address to local programs.</summary>
        public static NamedPipeChannel OpenLocalService(JobManager.JobManager jobManager)
        {
            NamedPipeChannel.LocalServiceUri = jobManager.StartReceiver();
            return new NamedPipeChannel();
        }

        public void StopService()
        {
            _namedPipeChannel?.Dispose();
            _namedPipeChannel = null;
            UserTokenManager?.Dispose();
            UserTokenManager = null;
            _cloudConnector?.Dispose();
            _cloudConnector = null;
            _jobManager?.Dispose();
            _jobManager = null;
            Logger.Log("[SecurePullPrintService] Stopped.");
        }
    }
}
