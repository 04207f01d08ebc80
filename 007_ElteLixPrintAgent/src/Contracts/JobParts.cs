namespace ElteLix.PrintAgent.Contracts
{
	using System.Runtime.Serialization;

	// Contract types that the job, agent and service contracts name; members as their callers use them.

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class User
	{
		[DataMember(IsRequired = true)]
		public string UserName { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Domain { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string OpenIdLoginEmail { get; set; }
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Costing
	{
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Transaction
	{
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Usb
	{
	}

	/// <summary>
	/// What SNMP tells about a network printer.
	/// </summary>
	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Snmp
	{
		[DataMember(EmitDefaultValue = false)]
		public string PrinterType { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string PrinterModel { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string PrinterSerial { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string AssetTag { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string SubnetCIDR { get; set; }
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Diagnostics
	{
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class AgentDownload
	{
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class AgentAction
	{
	}

	[DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
	public class Counts
	{
	}

	[DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
	public class ContentsDiagnostics
	{
	}

	[DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
	public class HomeDeviceDetection
	{
	}

	[DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
	public class UniprintEnvironment
	{
	}

	[DataContract(Namespace = Namespaces.Beacon)]
	public class SnmpV3Configurations
	{
	}

	[DataContract(Namespace = Namespaces.Beacon)]
	public class TelemetryEvent
	{
	}

	[DataContract(Namespace = Namespaces.Beacon)]
	public class DataProtectionSettings
	{
	}
}
