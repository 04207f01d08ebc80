using System.Runtime.Serialization;

namespace ElteLix.SecurePullPrint.Service
{
	/// <summary>
	/// Cost of a held job for the local UI; null when the job has no price.
	/// </summary>
	[DataContract]
	public class JobCostForLocalUi
	{
		[DataMember]
		public decimal? Cost { get; set; }

		[DataMember]
		public string Currency { get; set; }
	}
}
