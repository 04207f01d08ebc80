/*
 * Holds one required switch for policy printing, with a ToString that prints it.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class PolicyPrint
	{
		[DataMember(IsRequired = true)]
		public bool Enabled { get; set; }

		public override string ToString() => $"{nameof(PolicyPrint)}({nameof(Enabled)}: {Enabled})";
	}
}
