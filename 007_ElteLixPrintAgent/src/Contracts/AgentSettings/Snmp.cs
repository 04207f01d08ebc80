/*
 * Holds the required SNMP settings: a switch, the port, community strings, a retry count and a
 * timeout in milliseconds, with no range checks on the numbers.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class Snmp
	{
		[DataMember(IsRequired = true)]
		public bool Enabled { get; set; }

		[DataMember(IsRequired = true)]
		public int Port { get; set; }

		[DataMember(IsRequired = true)]
		public string[] Communities { get; set; }

		[DataMember(IsRequired = true)]
		public int Retries { get; set; }

		[DataMember(IsRequired = true)]
		public int TimeoutInMilliseconds { get; set; }

		/// <summary>
		/// Communities prints as the array's type name, not its entries.
		/// </summary>
		public override string ToString() => $"{nameof(Snmp)}({nameof(Enabled)}: {Enabled}, {nameof(Port)}: {Port}, {nameof(Communities)}: {Communities}, {nameof(Retries)}: {Retries}, {nameof(TimeoutInMilliseconds)}: {TimeoutInMilliseconds})";
	}
}
