/*
 * Has no data members, so serialization records only whether an instance is present.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class RemoteLogTransfer
	{
		public override string ToString() => $"{nameof(RemoteLogTransfer)}()";
	}
}
