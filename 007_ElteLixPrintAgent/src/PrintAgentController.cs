namespace ElteLix.PrintAgent
{
    using System;
    using System.IO;
    using System.Threading;
    using ElteLix.Library;
    using ElteLix.PrintAgent.Communication;
    using ElteLix.PrintAgent.Contracts;
    using ElteLix.PrintAgent.Logging;
    using ElteLix.PrintAgent.PolicyService;
    using ElteLix.PrintAgent.Registration;

    /// <summary>
    /// The agent's background tasks and the steps of its start that the start-up code names.
    /// </summary>
    public static partial class PrintAgentController
    {
        static PrintAgentController()
        {
            var day = TimeSpan.FromDays(1);
            healthReportingTask = new ScheduledTask(TaskNames.HealthReporting, ReportHealth, TimeSpan.Zero, day, TimeSpan.FromHours(1));
            agentUpdateTask = new ScheduledTask(TaskNames.AgentUpdate, UpdateAgent, TimeSpan.Zero, day, day);
            offlinePostingTask = new ScheduledTask(TaskNames.OfflinePosting, PostOfflineJobs, TimeSpan.Zero, day, TimeSpan.FromMinutes(15));
            automaticFileUploadTask = new ScheduledTask(TaskNames.AutomaticFileUpload, UploadHrFiles, TimeSpan.Zero, day, TimeSpan.FromDays(2));

            lifetimeEvents.ServiceStarting += (sender, e) =>
            {
                StartComponent("policy service", () =>
                {
                    PolicyServiceHostFactory.InitializeInstance(PolicyNotificationService.PolicyNotificationService.Instance);
                    PolicyServiceHostFactory.Instance.Start();
                });
                StartComponent("spool uploads", () => JobUploadProcessing.Instance.Start());
                StartComponent("settings invalidation", SettingsEventObserver.StartWaitingForInvalidateEvent);
                StartComponent("log level switch", LoggingManager.Start);
            };
            lifetimeEvents.ServiceStopping += (sender, e) =>
            {
                JobUploadProcessing.Instance.Stop();
                SettingsEventObserver.StopWaitingForInvalidateEvent();
            };
        }

        /// <summary>A component that cannot start (e.g. without Windows) is logged and the others still start.</summary>
        static void StartComponent(string name, Action start)
        {
            try
            {
                start();
                Logger.Log("Started {0}", name);
            }
            catch (Exception x)
            {
                Logger.LogWarning("Could not start {0}: {1}", name, x.Message);
            }
        }

        /// <summary>Stops further restarts of the service by the installer while it runs (registry "SuppressRestart").</summary>
        static void SetSuppressRestart()
        {
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, "SuppressRestart", 1);
        }

        /// <summary>After an upgrade the configuration is closed off with the running version.</summary>
        static void SetConfigVersion()
        {
            LocalConfig.Instance.SaveConfigVersion();
        }

        static string GetPrintAgentPath()
        {
            return LocalConfig.Instance.PrintAgentPath ?? LocalConfig.Instance.BaseInstallPath;
        }

        /// <summary>Heartbeat: reports the agent, its version and its fault state to the server.</summary>
        static void ReportHealth(object state)
        {
            var work = (WorkerSharedData)state;
            var config = LocalConfig.Instance;
            int faulted = 0;
            string reason = null;
            if (RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.AgentFaultReason) != null)
                config.GetFaultStatus(ref faulted, ref reason);
            Interlocked.Increment(ref stats.GetHeartbeatTick);
            try
            {
                var beacon = BeaconService.InstanceOrNull() ?? throw new System.Net.WebException("No server URL is set");
                var agent = new Agent
                {
                    Name = Environment.MachineName,
                    Domain = Environment.UserDomainName,
                    Hostname = System.Net.Dns.GetHostName(),
                    AgentVersion = config.CurrentVersion?.ToString(),
                    DeploymentType = config.DeploymentType,
                    AgentType = PrintAgentType.Windows,
                    Status = faulted != 0 ? "Faulted: " + reason : config.MachineRequiresReboot() ? "RebootRequired" : "Running",
                };
                agent.SetLastJobTime(config.GetLastJobPostedTime());
                agent.SetSettingsUpdatedTime(SettingsManager.Instance.SettingsUpdatedTime);
                beacon.ReportAgent(agent);
                work.Success = true;
            }
            catch (Exception x)
            {
                Interlocked.Increment(ref stats.GetHeartbeatFailed);
                Logger.Warning("Heartbeat failed: {0}", x.Message);
            }
            NotifyInteropClients(null);
        }

        /// <summary>Daily: the settings and the public API list are fetched again unless updates are turned off.</summary>
        static void UpdateAgent(object state)
        {
            var work = (WorkerSharedData)state;
            if (LocalConfig.Instance.AutomaticUpdateDisabled())
            {
                Logger.Log("Automatic update is disabled");
                work.Success = true;
                return;
            }
            DailySettingRefresh();
            AgentRegistration.SyncPublicApisNoThrow();
            work.Success = SettingsManager.Instance.SettingsLoaded;
        }

        static void PostOfflineJobs(object state)
        {
            var work = (WorkerSharedData)state;
            work.WorkDone = OfflineJobs.PostSaved();
            if (OfflineJobs.Count == 0 && work.WorkDone == 0)
                work.Success = true;
        }

        /// <summary>
        /// HR files dropped into HR\IncomingFiles are imported on the server, then moved to ProcessedFiles or FailedFiles.
        /// </summary>
        static void UploadHrFiles(object state)
        {
            var work = (WorkerSharedData)state;
            var config = LocalConfig.Instance;
            var beacon = BeaconService.InstanceOrNull();
            var failed = 0;
            foreach (var file in Directory.GetFiles(config.AutomaticHrFileUploadPath))
            {
                var name = Path.GetFileName(file);
                try
                {
                    if (beacon == null) throw new System.Net.WebException("No server URL is set");
                    using (var stream = File.OpenRead(file))
                        beacon.ImportUsers(name, stream);
                    File.Move(file, Path.Combine(config.AutomaticHrFileUploadSuccessPath, name), true);
                    work.WorkDone++;
                }
                catch (Exception x) when (x is System.Net.WebException || x is IOException || x is UnauthorizedAccessException)
                {
                    Logger.Warning("HR file {0} was not uploaded: {1}", name, x.Message);
                    failed++;
                    if (File.Exists(file))
                        File.Move(file, Path.Combine(config.AutomaticHrFileUploadFailedPath, name), true);
                }
            }
            if (failed == 0) work.Success = true;
        }
    }

    /// <summary>
    /// Start and stop of the service, for the components that start and stop with it.
    /// </summary>
    public sealed class ServiceLifetimeEvents : IServiceLifetimeEvents
    {
        public event EventHandler ServiceStarting;
        public event EventHandler ServiceStopping;

        public void OnServiceStarting() => ServiceStarting?.Invoke(this, EventArgs.Empty);

        public void OnServiceStopping() => ServiceStopping?.Invoke(this, EventArgs.Empty);
    }
}
