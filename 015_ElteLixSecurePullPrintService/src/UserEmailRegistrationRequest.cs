namespace ElteLix.SecurePullPrint.Service
{
	/// <summary>
	/// Base of the e-mail registration requests: the address being registered.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class UserEmailRegistrationRequest
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public string Email { get; set; }
	}
}
