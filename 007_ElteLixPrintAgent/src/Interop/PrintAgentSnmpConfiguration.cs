/*
 * Builds SNMP settings once, in the constructor, from the agent's SNMP settings and the SNMPv3
 * configuration list. The one object serves as the asset-management configuration, the collection
 * settings and the SNMP configuration. PrintAgentInterop.Initialize passes it to LocalMachine, and
 * its protocol configurations are then copied into the device monitor settings. Apart from
 * Instrumentation, every value is fixed after construction.
 */
using System.Collections.Generic;
using System.Linq;
using ElteLix.AssetManagement.Asset;
using ElteLix.AssetManagement.Configuration;
using ElteLix.AssetManagement.Library.Instrumentation;
using ElteLix.AssetManagement.Library.Snmp;
using ElteLix.PrintAgent.Contracts;
using SnmpConfiguration = ElteLix.PrintAgent.Contracts.AgentSettings.Snmp;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Interop configuration implementation that returns user configured SNMP community and port settings.
    /// </summary>
    internal sealed class PrintAgentSnmpConfiguration : IAssetManagementConfiguration, ICollectionSettings, ISnmpConfiguration
    {
        private bool enabled;
        private IEnumerable<string> communities;
        private int port;
        private IInstrumentation instrumentation;
        private AssetData globalVariables;
        private int requestRetries;
        private int requestTimeout;
        private readonly ISnmpProtocolConfigurations protocolConfigurations;
        
        public PrintAgentSnmpConfiguration()
        {
            var snmpConfiguration = SettingsManager.Settings.SNMP;

            // Null communities are treated as an empty list, and each community becomes one get
            // configuration.
            var snmpGetConfigurations = (snmpConfiguration.Communities ?? new string[] { }).Select(x => (ISnmpProtocolConfiguration)new SnmpGetProtocolConfiguration
            {
                Community = x
            });

            var snmpPutConfigurations = SnmpConfigurationsManager.Instance.SnmpV3ConfigurationList.Select((v3) => (ISnmpProtocolConfiguration)ToSnmpProtocolConfiguration(v3));

            // ToList evaluates both lazy sequences now, with get entries first; for example, two
            // communities and one v3 entry give three configurations in that order.
            var allConfigurations = snmpGetConfigurations.Concat(snmpPutConfigurations).ToList();

            Enabled = snmpConfiguration.Enabled;
            Port = snmpConfiguration.Port;
            // The raw array is kept here and may be null, unlike the get configurations built
            // above.
            Commnities = snmpConfiguration.Communities;
            RequestRetries = snmpConfiguration.Retries;
            RequestTimeout = snmpConfiguration.TimeoutInMilliseconds;

            // The protocol set is built from the list captured above, so later settings changes
            // are not seen.
            protocolConfigurations = new SnmpProtocolConfigurations(allConfigurations);
            globalVariables = new AssetData();
            globalVariables.AddValue("$ApplyModelFilters", false);
        }

        private static ISnmpProtocolConfiguration ToSnmpProtocolConfiguration(SnmpV3Configuration v3)
        {
            // Copies the v3 user and its authentication and privacy credentials field by field.
            return new SnmpPutProtocolConfiguration
            {
                Username = v3.UserName,
                AuthenticationPassword = v3.AuthenticationPassword,
                AuthenticationProtocol = v3.AuthenticationProtocol,
                PrivacyPassword = v3.PrivacyPassword,
                PrivacyProtocol = v3.PrivacyProtocol
            };
        }

        public bool Enabled
        {
            get { return enabled; }
            private set { enabled = value; }
        }

        public IEnumerable<string> Commnities
        {
            get { return communities; }
            private set { communities = value; }
        }

        public int Port
        {
            get { return port; }
            private set { port = value; }
        }

        public ICollectionSettings CollectionSettings
        {
            // Returning this lets the single object serve every interface.
            get { return this; }
        }

        public IInstrumentation Instrumentation
        {
            get { return instrumentation; }
            set { instrumentation = value; }
        }

        public ISnmpConfiguration SnmpConfiguration
        {
            get { return this; }
        }

        public int ConcurrencyLimit
        {
            // The limit is a constant 30 and is not read from settings.
            get { return 30; }
        }

        public bool DisableHostnameLookup
        {
            // This is separate from the device monitor's DisableHostnameLookup, which Initialize
            // sets to true.
            get { return false; }
        }

        public IAssetData GlobalVariables
        {
            get { return globalVariables; }
        }

        public string DefaultCommunity
        {
            get { return "public"; }
        }

        public int DefaultPort
        {
            // Port comes from settings, while DefaultPort is a fixed 161.
            get { return 161; }
        }

        public int PingRequestDelay
        {
            get { return 0; }
        }

        public int RequestRetries
        {
            get { return requestRetries; }
            private set { requestRetries = value; }
        }

        public int RequestTimeout
        {
            get { return requestTimeout; }
            private set { requestTimeout = value; }
        }

        public ISnmpProtocolConfigurations ProtocolConfigurations
        {
            get { return protocolConfigurations; }
        }
    }
}
