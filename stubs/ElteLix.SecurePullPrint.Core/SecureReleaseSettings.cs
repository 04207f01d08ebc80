// Stand-in for ElteLix.SecurePullPrint.Core.SecureReleaseSettings (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>Secure release part of the customer's settings.</summary>
    public class SecureReleaseSettings
    {
        public AuthenticationProvider AuthenticationProvider { get; set; }
        public bool PinCodeEnabled { get; set; }
    }
}
