/*
 * Holds the application tracking injection switch and its exclusion list, both of which must be
 * present when deserialized, plus an inclusion list.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class ApplicationTrackingInjection
	{
		[DataMember(IsRequired = true)]
		public bool Enabled { get; set; }

		[DataMember(IsRequired = true)]
		public string[] Exclusions { get; set; }

		/// <summary>
		/// Has no DataMember attribute, so the data contract serializer neither reads nor writes
		/// it.
		/// </summary>
		public string[] Inclusions { get; set; }

		public override string ToString() => $"{nameof(ApplicationTrackingInjection)}({nameof(Enabled)}: {Enabled}, {nameof(Exclusions)}: {Exclusions}, {nameof(Inclusions)}: {Inclusions})";
	}
}
