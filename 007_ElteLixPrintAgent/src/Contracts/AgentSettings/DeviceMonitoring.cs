/*
 * Holds the device monitoring mode as a required free-form string, and nothing here checks it
 * against a fixed set of values.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class DeviceMonitoring
	{
		[DataMember(IsRequired = true)]
		public string Mode { get; set; }

		public override string ToString() => $"{nameof(DeviceMonitoring)}({nameof(Mode)}: {Mode})";
	}
}
