/*
 * Carries job tracking settings. The workstation and page counting sections are required, and
 * several boolean switches are optional and read as false when absent. ToString flattens
 * everything, including each nested section through its own ToString.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class JobTracking
	{
		[DataMember(IsRequired = true)]
		public bool IncludeDiagnosticDetail { get; set; }

		[DataMember(IsRequired = true)]
		public WorkstationTracking Workstation { get; set; }

		[DataMember(IsRequired = true)]
		public PageCounting PageCounting { get; set; }

		[DataMember(IsRequired = true)]
		public bool UserLookup { get; set; }

		[DataMember(IsRequired = false)]
		public bool DisableHostnameLookup { get; set; }

		[Obsolete]
		[DataMember(IsRequired = false)]
		public bool DisableReporting { get; set; }

		/// <summary>
		/// This lowercase wrapper serializes DisableDirectReporting under that exact wire name,
		/// which is why the public property below carries no DataMember.
		/// </summary>
		[DataMember(IsRequired = false, Name = nameof(DisableDirectReporting))]
		public bool disableDirectReporting
		{
			get => DisableDirectReporting;
			set => DisableDirectReporting = value;
		}
		public bool DisableDirectReporting { get; set; }

		public override string ToString()
		{
			// Reads the obsolete flag inside a try, so a failure on that one value prints a
			// placeholder and does not abort the whole string.
			string DisableReportingAsString()
			{
				try
				{
					return $"{DisableReporting}";
				}
				catch (Exception)
				{
					return "<<not supported>>";
				}
			}
			return $"{nameof(JobTracking)}({nameof(IncludeDiagnosticDetail)}: {IncludeDiagnosticDetail}, {nameof(Workstation)}: {Workstation}, {nameof(PageCounting)}: {PageCounting}, {nameof(UserLookup)}: {UserLookup}, {nameof(DisableHostnameLookup)}: {DisableHostnameLookup}, {nameof(DisableReporting)}: {DisableReportingAsString()}, {nameof(DisableDirectReporting)}: {DisableDirectReporting})";
		}
	}
}
