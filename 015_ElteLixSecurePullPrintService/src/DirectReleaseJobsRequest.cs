/*
 * Data contract that carries a printer address and an array of job GUIDs. Neither member is
 * checked for null or emptiness here.
 */
using System;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service
{
	[System.Runtime.Serialization.DataContractAttribute]
	public class DirectReleaseJobsRequest
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string PrinterAddress { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public Guid[] JobIdList { get; set; }
	}
}
