/*
 * Base type for responses: an ErrorCode string, three predefined code constants and an
 * ErrorMessage.
 */
using System;
using System.Runtime.Serialization;

namespace ElteLix.SecurePullPrint.Service
{
	[DataContract]
	public class ResponseBase
	{
		public const string Error_Failed = "Failed";
		public const string Error_AlreadyExists = "AlreadyExists";
		public const string Error_Unavailable = "Unavailable";

		/// <summary>
		/// Left out of the output when null. ErrorMessage, by contrast, is always written, even
		/// when it is null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public String ErrorCode { get; set; }

		[DataMember]
		public String ErrorMessage { get; set; }
	}
}
