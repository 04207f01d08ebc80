using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts
{
    /// <summary>
    /// Core data object that represents an agent.
    /// </summary>
    [DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
    public class Agent : ILocalMachine
    {
        #region Private members
        private string schemaVersion;
        private string customer;
        private string name;
        private string domain;
        private string ipAddr;
        private string hostname;
        private string operatingSystem;
        private string agentVersion;
        private string deviceCollectionRulesVersion;
        private string deploymentType;
        private string settingsUpdatedUtc;
        /// <summary>
        /// The serialized value is stored as a string; the AgentType property converts it to and
        /// from PrintAgentType.
        /// </summary>
        [DataMember(IsRequired = true, Name = "AgentType")]
        private string agentType;
        private UniprintEnvironment uniprintEnvironment;
        // For the 2.1.0.0 release we have decided to not publish JobTime
        // We are plumbing the model code here in case the current usage
        // needs to change in the future.
        private string lastJobTime;
        private string status;
        private Component[] components;
        private bool somePrinterDataOrWebUiEnabled;
        #endregion

        public Agent()
        {
            // New agents default to schema "1.0" and status "OK", so these required members are
            // filled before serialization.
            SchemaVersion = "1.0";
            Status = "OK";
        }

        #region Public properties


        [DataMember(IsRequired = true)]
        public string SchemaVersion
        {
            get { return schemaVersion; }
            set { schemaVersion = value; }
        }

        /// <summary>
        /// The customer account identifier.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Customer
        {
            get { return customer; }
            set { customer = value; }
        }

        /// <summary>
        /// The short hostname of the agent.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The domain name of the computer. Can be empty.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        /// <summary>
        /// The current IPv4 address.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string IPAddress
        {
            get { return ipAddr; }
            set { ipAddr = value; }
        }

        /// <summary>
        /// The full hostname of the agent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        /// <summary>
        /// The operating system info.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string OperatingSystem
        {
            get { return operatingSystem; }
            set { operatingSystem = value; }
        }

        /// <summary>
        /// The version of the current Beacon agent.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string AgentVersion
        {
            get { return agentVersion; }
            set
            {
                agentVersion = value;
            }
        }
        /// <summary>
        /// Device collection rules version of the Print Agent
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DeviceCollectionRulesVersion
        {
            get { return deviceCollectionRulesVersion; }
            set
            {
                deviceCollectionRulesVersion = value;
            }
        }

        /// <summary>
        /// Can be "application" or "autonomous". Prior to 2.3.0.0 all agents were application deployments.
        /// As of 2.3.0.0 autonomous deployments are also supported.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string DeploymentType
        {
            get { return deploymentType; }
            set { deploymentType = value; }
        }

        /// <summary>
        /// The UTC timestamp of the agent's settings blob.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string SettingsUpdatedTime
        {
            get { return settingsUpdatedUtc; }
            set { settingsUpdatedUtc = value; }
        }

        /// <summary>
        /// This property is marked as private because it is scheduled for deprecation.
        /// The UTC timestamp of the last print job.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string JobTime
        {
            get { return lastJobTime; }
            set { lastJobTime = value; }
        }

        /// <summary>
        /// The agent status ("OK", "WARN", "ERROR")
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Represents the running environment that this agent is operating under
        /// </summary>
        public PrintAgentType AgentType
        {
            // Enum.Parse throws when agentType is null or is not a name in PrintAgentType, for
            // example on an agent where it was never set.
            get { return (PrintAgentType)Enum.Parse(typeof(PrintAgentType), agentType); }
            set { agentType = value.ToString(); }
        }

        /// <summary>
        /// The agent's environment details if it's an unprivileged Uniprint RX advanced agent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public UniprintEnvironment UniprintEnvironment
        {
            get { return uniprintEnvironment; }
            set { uniprintEnvironment = value; }
        }

        /// <summary>
        /// The optional array of small component descriptions.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public Component[] Components
        {
            get { return components; }
            set { components = value; }
        }

        /// <summary>
        /// If set to true then the agent's settings must include true for SecurePullPrint==true.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool SecurePullPrint
        {
            // The backing field name differs from the property name; serialization uses the
            // property name SecurePullPrint.
            get { return somePrinterDataOrWebUiEnabled; }
            set { somePrinterDataOrWebUiEnabled = value; }
        }

        /// <summary>
        /// Update the UTC timestamp of the most recent print job.
        /// </summary>
        /// <param name="utc">The nullable UTC datetime of the job.</param>
        public void SetLastJobTime(DateTime? utc)
        {
            // The "o" round-trip format keeps full precision and the DateTime kind; null clears
            // the stored value.
            lastJobTime = utc.HasValue ? utc.Value.ToString("o") : null;
        }

        /// <summary>
        /// Update the UTC timestamp of the user settings blob.
        /// </summary>
        /// <param name="utc">The nullable UTC datetime of the settings.</param>
        public void SetSettingsUpdatedTime(DateTime? utc)
        {
            settingsUpdatedUtc = utc.HasValue ? utc.Value.ToString("o") : null;
        }

        #endregion
    }
}
