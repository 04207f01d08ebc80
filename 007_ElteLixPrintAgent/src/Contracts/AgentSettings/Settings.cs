/*
 * Root settings contract that combines the agent's sections; most are required, and several
 * optional ones are left out when null. The update date and the desired state travel as strings
 * behind typed properties, so bad text is handled when a property is read, not during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public partial class Settings
	{
		/// <summary>
		/// New instances start at schema version 1.0, but the data contract serializer does not run
		/// constructors, so deserialized objects keep only the version the payload supplies.
		/// </summary>
		public Settings()
		{
			SchemaVersion = "1.0";
		}

		[DataMember(IsRequired = true)]
		public string SchemaVersion { get; set; }

		[DataMember(Name = nameof(DateSettingsUpdated))]
		string dateSettingsUpdated;
		/// <summary>
		/// If empty, it is assumed the settings are not fresh.
		/// </summary>
		public DateTime DateSettingsUpdated
		{
			// Missing or whitespace text reads as DateTime.MinValue; any other text goes through
			// DateTime.Parse, which throws on malformed input.
			get => string.IsNullOrWhiteSpace(dateSettingsUpdated) ? DateTime.MinValue : DateTime.Parse(dateSettingsUpdated);
			// Stores round-trip UTC text, so local noon at UTC+2 is stored as 10:00 with a
			// trailing Z.
			set => dateSettingsUpdated = value.ToUniversalTime().ToString("O");
		}

		[DataMember(IsRequired = true)]
        public ApplicationTracking ApplicationTracking { get; set; }
		
		[DataMember(IsRequired = true)]
		public JobTracking JobTracking { get; set; }

		[DataMember(IsRequired = true)]
		public string NormalizationRules { get; set; }
		
		[DataMember(IsRequired = true)]
		public Snmp SNMP { get; set; }
		
		[DataMember(IsRequired = true)]
		public DeviceMonitoring DeviceMonitoring { get; set; }
		
		[DataMember(EmitDefaultValue = false)]
		public InformationProtection InformationProtection { get; set; }
		
		[DataMember(EmitDefaultValue = false)]
		public PortCorrectionTool PortCorrectionTool { get; set; }
		
		/// <summary>
		/// ActiveDirectory settings are no longer supported.  This exists only for backwards compatibility.
		/// </summary>
		[DataMember(EmitDefaultValue = true)]
		public string ActiveDirectorySettings { get; set; }

		[DataMember(EmitDefaultValue = true)]
		public ActiveDirectoryScheduling ActiveDirectoryScheduling { get; set; }
		
		[DataMember(EmitDefaultValue = false)]
		public RemoteDiagnosticsControl RemoteDiagnosticsControl { get; set; }
		
		[DataMember(EmitDefaultValue = false)]
		public SecurePullPrint SecurePullPrint { get; set; }
		
		[DataMember(EmitDefaultValue = false)]
		public DirectPrint DirectPrint { get; set; }
		
		[DataMember(EmitDefaultValue = false)]
		public PolicyPrint PolicyPrint { get; set; }

		[DataMember(EmitDefaultValue = true)]
		public RemoteLogTransfer RemoteLogTransfer { get; set; }

		[DataMember(EmitDefaultValue = false, Name = nameof(DesiredAgentState))]
		string desiredAgentState;
		public DesiredAgentState DesiredAgentState
		{
			// Unknown or missing text gives the enum default, and because EmitDefaultValue is
			// false, a string that was never set is left out on write.
			get => Enum.TryParse(desiredAgentState, true, out DesiredAgentState state) ? state : default(DesiredAgentState);
			set => desiredAgentState = value.ToString();
		}
	}
}
