using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	public partial class Settings
	{
		[DataMember(Name = nameof(Components), EmitDefaultValue = false)]
		Components components;

		/// <summary>
		/// The agent components the server turns on; all off when the settings name none.
		/// </summary>
		public Components Components
		{
			get => components ?? (components = new Components());
			set => components = value;
		}
	}

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class Components
	{
		/// <summary>Jobs are held for secure release (SecureDirect).</summary>
		[DataMember]
		public bool SecurePullPrint { get; set; }

		/// <summary>Jobs are monitored at the printer (device page counts).</summary>
		[DataMember]
		public bool PrintMonitor { get; set; }
	}
}
