/*
 * Serializable login request holding a user name and a password as plain string members, with no
 * validation.
 */
namespace ElteLix.SecurePullPrint.Service
{
	#region Login OpenId

	/// <summary>
	/// Init User Login
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class LoginRequest
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string Username { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Password { get; set; }
	}
	#endregion
}
