using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	public partial class Settings
	{
		[DataMember(EmitDefaultValue = false)]
		public Blueprint Blueprint { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Filtering Filtering { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public PolicyChange PolicyChange { get; set; }

		/// <summary>Hours a held job may wait for release before its upload record is dropped.</summary>
		[DataMember(EmitDefaultValue = false)]
		public double HeldJobPostingTimeOut { get; set; }

		/// <summary>The settings the agent works with before it has any from the server.</summary>
		public static Settings Default() => new Settings
		{
			Blueprint = new Blueprint(),
			Filtering = new Filtering { CopiesEnabled = true, InformationProtection = new InformationProtection { Fields = new ProtectionField[0] } },
			PolicyChange = new PolicyChange(),
			SNMP = new Snmp(),
			HeldJobPostingTimeOut = 24,
		};
	}

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class Blueprint
	{
		[DataMember(EmitDefaultValue = false)]
		public string FendeNorerName { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string DefaultPrintAgentCertificateId { get; set; }
	}

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class Filtering
	{
		/// <summary>False drops the page copy counts from posted jobs.</summary>
		[DataMember(EmitDefaultValue = false)]
		public bool? CopiesEnabled { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public InformationProtection InformationProtection { get; set; }
	}

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class PolicyChange
	{
		/// <summary>True refreshes aged policies before a print is posted.</summary>
		[DataMember(EmitDefaultValue = false)]
		public bool PolicyAging { get; set; }
	}
}
