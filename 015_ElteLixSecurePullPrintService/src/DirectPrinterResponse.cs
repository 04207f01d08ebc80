/*
 * Response type that adds a serialized DirectPrinter to the error fields it inherits from
 * ResponseBase.
 */
using System.Runtime.Serialization;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service
{
	[DataContract]
	public class DirectPrinterResponse : ResponseBase
	{
		[DataMember]
		public DirectPrinter DirectPrinter { get; set; }
	}
}
