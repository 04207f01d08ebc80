using System;
using System.Runtime.InteropServices;
using ElteLix.AssetManagement.Configuration;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.PolicyService;
using ElteLix.PrintAgent.Util;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// This class is the interoperability surface of the clientless print agent.
    /// Since the client-server architecture relies on WCF communication, we must compile
    /// the service into a native DLL (interop). The primary role of this module is to
    /// encapsulate each of the core print agent services and expose COM methods on each.
    /// 
    /// An IKeyValueBag is used which allows the JavaScript client to store temporary configuration
    /// settings to be passed to C#. Initialization of the service occurs via JavaScript when the
    /// client loads the clientless embedded web page.
    /// </summary>
    [Guid("cccc7fcc-ebfa-474d-b7b3-ddebd36bfe7A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("ElteLix.PrintAgentInterop")]
    public class PrintAgentInterop : IPrintAgentInterop
    {
        /// <summary>The policy host a client's start opened in this process; a later start opens it again.</summary>
        private static PolicyServiceHost policyServiceHost;

        public PrintAgentInterop()
        {
        }

        /// <summary>
        /// A key value bag is shared with the Javascript implementation for passing agent service settings
        /// </summary>
        public IKeyValueBag CreateKeyValueBag()
        {
            return new KeyValueBag();
        }

        /// <summary>
        /// Initializes all the component services of the interop layer.
        /// V2 The JobProcessor now embeds a full API
        /// </summary>
        public bool Initialize(IKeyValueBag settings)
        {
            AgentLog.Global.Info("Initializing");

            // The assembly redirect binding is added before the logger and the other services
            // below are initialised.
            IdentityUtil.AddAssemblyRedirectBinding();

            // As in the service's start, the configuration is loaded first, so LocalConfig.Current is assigned
            // for the helpers that read it (the settings cache, job posting).
            LocalConfig.Current = LocalConfig.Instance;

            Logger.Initialize();

            HttpWebRequestUtil.InitializeTelemetryInteropRequest(settings);

            // The local machine must hold the SNMP configuration before processors are
            // initialised, because the device monitor settings below read its protocol
            // configurations.
            LocalMachine.Initialize(new PrintAgentSnmpConfiguration());

            JobProcessorContext.InitializeProcessors(ServiceType.ClientlessPrintAgent);


            // Override the settings of SMTP and SNMP.
            CoreSettings.Instance.AccountingSMTP.Port = 25;
            // These SMTP and device monitor values are written after processor initialisation, so
            // they replace whatever settings that step loaded.
            CoreSettings.Instance.AccountingSMTP.UseSSL = false;

            CoreSettings.Instance.deviceMonitor.DisableHostnameLookup = true;
            CoreSettings.Instance.deviceMonitor.Port = 161;
            // The device monitor shares the protocol list built in PrintAgentSnmpConfiguration,
            // covering both community and SNMPv3 entries.
            CoreSettings.Instance.deviceMonitor.ProtocolConfigurations = JobProcessorContext.Instance.LocalMachine.SnmpConfiguration.ProtocolConfigurations;
            CoreSettings.Instance.deviceMonitor.DeleteJobAfterProcessing = true;

            // Direct print jobs use the default intercept monitor type.
            MonitorConfigurationsManager.DirectPrintMonitorType = MonitorConfigurationsManager.DefaultInterceptMonitorType;

            return true;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public void Start()
        {
            AgentLog.Global.Info("Starting");

            // The user's app answers the notifications of this process through the local policy service, so the
            // client opens it here, as the service's start does in its own process, unless one is open already.
            if (!PolicyServiceHostFactory.IsInitialized)
            {
                PolicyServiceHostFactory.InitializeInstance(PolicyNotificationService.PolicyNotificationService.Instance);
                policyServiceHost = PolicyServiceHostFactory.Instance;
            }
            policyServiceHost?.Start();

            JobProcessorContext.Instance.Start();
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        public void Stop()
        {
            AgentLog.Global.Info("Stopping");

            JobProcessorContext.Instance.Stop();
            policyServiceHost?.Stop();
        }

        /// <summary>
        /// The beacon service
        /// </summary>
        public IBeaconServer BeaconServer
        {
            // Each read of BeaconServer or DeviceMonitor returns a new instance, while
            // NotificationService and AssetManagement return shared instances.
            get { return new ElteLix.PrintAgent.Interop.BeaconServer(); }
        }

        /// <summary>
        /// The notification service.
        /// </summary>
        public IPolicyNotificationService NotificationService
        {
            get { return PolicyNotificationService.PolicyNotificationService.Instance; }
        }

        /// <summary>
        /// The asset manager
        /// </summary>
        public IAssetManagement AssetManagement
        {
            get { return ElteLix.PrintAgent.Interop.AssetManagement.Instance; }
        }

        /// <summary>
        /// The device monitor
        /// </summary>
        public IDeviceMonitor DeviceMonitor
        {
            get { return new ElteLix.PrintAgent.Interop.DeviceMonitor(); }
        }
    }
}
