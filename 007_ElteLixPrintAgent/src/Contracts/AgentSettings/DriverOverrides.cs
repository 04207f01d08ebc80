/*
 * Groups three required string lists of driver overrides for heuristics, page counting and
 * Windows; PageCounting holds this section.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class DriverOverrides
	{
		[DataMember(IsRequired = true)]
		public string[] Heuristics { get; set; }

		[DataMember(IsRequired = true)]
		public string[] PageCounter { get; set; }

		[DataMember(IsRequired = true)]
		public string[] Windows { get; set; }

		/// <summary>
		/// Arrays interpolate as their type name, so the list contents do not appear.
		/// </summary>
		public override string ToString() => $"{nameof(DriverOverrides)}({nameof(Heuristics)}: {Heuristics}, {nameof(PageCounter)}: {PageCounter}, {nameof(Windows)}: {Windows})";
	}
}
