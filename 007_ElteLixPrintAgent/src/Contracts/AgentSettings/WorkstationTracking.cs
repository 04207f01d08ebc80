/*
 * Wraps the required injection settings for workstation tracking, and ToString nests the
 * injection's own ToString inside its own.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class WorkstationTracking
	{
		[DataMember(IsRequired = true)]
		public WorkstationTrackingInjection Injection { get; set; }

		public override string ToString() => $"{nameof(WorkstationTracking)}({nameof(Injection)}: {Injection})";
	}
}
