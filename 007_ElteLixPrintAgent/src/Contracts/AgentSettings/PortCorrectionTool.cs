/*
 * Holds one required flag that says whether the port correction tool is scheduled automatically,
 * and ToString prints that flag.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class PortCorrectionTool
	{
		[DataMember(IsRequired = true)]
		public bool AutoSchedule { get; set; }

		public override string ToString() => $"{nameof(PortCorrectionTool)}({nameof(AutoSchedule)}: {AutoSchedule})";
	}
}
