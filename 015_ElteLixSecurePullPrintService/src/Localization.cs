/*
 * Data contracts for email registration, email verification, PIN setup and OpenID settings. The
 * two request types extend UserEmailRegistrationRequest and add one or two fields. The responses
 * report Success together with an ErrorCode string. None of these types holds logic, so all
 * behaviour lives in the code that fills and reads them.
 */
using System;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Service
{
	#region Verify

	/// <summary>
	/// Adds only Code; every other field comes from UserEmailRegistrationRequest.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class VerifyUserEmailRequest : UserEmailRegistrationRequest
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string Code { get; set; }
	}

	/// <summary>
	/// Init User Email
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class RegisterUserEmailResponse
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string Email { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public bool Success { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string ErrorCode { get; set; }
	}

	/// <summary>
	/// Verify User Email
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class VerifyUserEmailResponse
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string Email { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public bool Success { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Token { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string ErrorCode { get; set; }

		/// <summary>
		/// Nullable, so a missing expiry can be told apart from zero. This class does not fix the
		/// unit.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public long? ExpiresIn { get; set; }

		/// <summary>
		/// IdentityToken and RefreshToken are booleans, not token strings. The token text itself
		/// travels in Token.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public bool IdentityToken { get; set; }

		/// <summary>
		/// Refresh Token
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public bool RefreshToken { get; set; }

		/// <summary>
		/// Token Type or Application Type
		/// </summary>        
		[System.Runtime.Serialization.DataMemberAttribute]
		public string TokenType { get; set; }
	}

	/// <summary>
	/// Carries both Pin and Token on top of the inherited registration fields.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class RegisterUserPinRequest : UserEmailRegistrationRequest
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string Pin { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Token { get; set; }
	}

	/// <summary>
	/// Three plain strings; this type does not check their URL format.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class OpenIdSettings
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string LoginBaseUrl { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string CustomerId { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string CallBackBaseUrl { get; set; }
	}
	#endregion
}
