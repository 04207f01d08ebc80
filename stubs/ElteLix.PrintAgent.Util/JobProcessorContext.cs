// Stand-in for the clientless agent's job processor host: keeps the handed-over jobs in memory and whether it runs.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ElteLix.PrintAgent.Util
{
    public class JobProcessorContext
    {
        public static JobProcessorContext Instance { get; private set; } = new JobProcessorContext(ServiceType.PrintAgent);

        JobProcessorContext(ServiceType serviceType)
        {
            ServiceType = serviceType;
            Processors = serviceType == ServiceType.ClientlessPrintAgent
                ? new[] { "Beacon", "SecureDirect", "DeviceMonitor", "Telemetry" }
                : new[] { "Beacon" };
        }

        /// <summary>Sets up the processors of the agent type, with fresh core settings.</summary>
        public static void InitializeProcessors(ServiceType serviceType)
        {
            Instance = new JobProcessorContext(serviceType);
            CoreSettings.Instance = new CoreSettings();
        }

        public ServiceType ServiceType { get; }
        public IReadOnlyList<string> Processors { get; }
        public bool IsRunning { get; private set; }
        public LocalMachine LocalMachine => LocalMachine.Current;
        public FileQueue FileQueue { get; } = new FileQueue();
        public JobLogger Logger { get; } = new JobLogger();

        /// <summary>Jobs handed to the processors, in order.</summary>
        public ConcurrentQueue<Job> Jobs { get; } = new ConcurrentQueue<Job>();

        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;

        public void IsAgentActive(out bool isActive) => isActive = IsRunning;

        internal void Enqueue(Job job) => Jobs.Enqueue(job);
    }
}
