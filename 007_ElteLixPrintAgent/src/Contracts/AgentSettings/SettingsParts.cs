using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	// Settings sections that Settings names; no caller reads their members.

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class ApplicationTracking
	{
	}

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class ActiveDirectoryScheduling
	{
	}
}
