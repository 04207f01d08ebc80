/*
 * Holds three required integer settings for workstation injection as plain numbers. This type
 * gives their bits no names and no checks, and ToString prints them in decimal.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class WorkstationTrackingInjection
	{
		[DataMember(IsRequired = true)]
		public int GlobalOptions { get; set; }

		[DataMember(IsRequired = true)]
		public int HookFlags { get; set; }

		[DataMember(IsRequired = true)]
		public int HookFlagsIPP { get; set; }

		public override string ToString() => $"{nameof(WorkstationTrackingInjection)}({nameof(GlobalOptions)}: {GlobalOptions}, {nameof(HookFlags)}: {HookFlags}, {nameof(HookFlagsIPP)}: {HookFlagsIPP})";
	}
}
