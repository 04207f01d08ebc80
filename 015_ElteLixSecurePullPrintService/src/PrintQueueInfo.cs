/*
 * Data contract that describes a print queue by name, description and a type string.
 */
using System.Runtime.Serialization;

namespace ElteLix.SecurePullPrint.Service
{
	[DataContract]
	public class PrintQueueInfo
	{
		public const string QueueTypeUnknown	= "Unknown";
		public const string QueueTypeSecureDirect = "SecureDirect";
		public const string QueueTypeWfh = "Wfh";

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// EmitDefaultValue false drops QueueType from the serialized output when it is null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string QueueType { get; set; }
	}
}
