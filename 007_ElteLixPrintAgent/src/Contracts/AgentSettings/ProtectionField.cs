/*
 * Pairs a field name with a protection type that travels as raw text and is parsed without regard
 * to case, falling back to the enum default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public partial class ProtectionField
	{
		[Required]
		[DataMember]
		public string Field { get; set; }

		[DataMember(Name = "Type")]
		[Required]
		string type;
		public ProtectionType Type
		{
			get => Enum.TryParse(type, true, out ProtectionType result) ? result : default(ProtectionType);
			set => type = value.ToString();
		}
		/// <summary>
		/// Treats Type as flags and lists every value that shares a bit with it; a Type of zero
		/// lists nothing, giving ": Field".
		/// </summary>
		public override string ToString() => $"{string.Join(", ", Enum.GetValues(typeof(ProtectionType)).Cast<ProtectionType>().Where(it => (Type & it) != 0).Select(it => it.ToString()))}: {Field}";
	}
}
