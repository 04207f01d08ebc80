/*
 * Wraps the list of protection fields, and ToString prints each field in brackets, separated by
 * commas.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class InformationProtection
	{
		/// <summary>
		/// Only data annotations validation requires this; the DataMember itself is optional to the
		/// serializer.
		/// </summary>
		[Required]
		[DataMember]
		public ProtectionField[] Fields { get; set; }
		public override string ToString() => $"{nameof(InformationProtection)}({nameof(Fields)}: [ {string.Join(", ", Fields.Select(field => $"[{field}]"))} ])";
	}
}
