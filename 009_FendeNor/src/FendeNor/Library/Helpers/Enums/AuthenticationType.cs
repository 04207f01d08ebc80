using System.ComponentModel.DataAnnotations;

namespace FendeNor.Library.Helpers.Enums
{
    /// <summary>
    /// Values of "uri-authentication-supported"; OAuth is signed in with a token.
    /// </summary>
    public enum AuthenticationType
    {
        None,
        RequestingUserName,
        Basic,
        Digest,
        Certificate,
        Negotiate,
        [Display(Name = "oauth")]
        Token
    }
}
