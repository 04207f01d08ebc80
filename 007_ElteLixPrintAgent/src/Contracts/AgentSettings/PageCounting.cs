/*
 * Holds the page counting source and its driver overrides, keeping the source as its raw wire
 * string and exposing it as an enum.
 */
using System;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class PageCounting
	{
		[DataMember(IsRequired = true, Name = nameof(PageCountSourceGlobal))]
		private string pageCountSourceGlobal;
		public PageCountSourceGlobal PageCountSourceGlobal
		{
			// Parses without regard to case, so unknown, null or empty text gives the enum's
			// default value rather than an error.
			get => Enum.TryParse(pageCountSourceGlobal, true, out PageCountSourceGlobal result) ? result : default(PageCountSourceGlobal);
			set => pageCountSourceGlobal = value.ToString();
		}

		[DataMember(IsRequired = true)]
		public DriverOverrides DriverOverrides { get; set; }

		public override string ToString() => $"{nameof(PageCounting)}({nameof(PageCountSourceGlobal)}: {PageCountSourceGlobal}, {nameof(DriverOverrides)}: {DriverOverrides})";
	}
}
