// Stand-in for the settings document of ElteLix.SecurePullPrint.Core (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>The customer's settings as the cloud sends them.</summary>
    public class ServiceSettings
    {
        public SecureReleaseSettings SecureReleaseSettings { get; set; } = new SecureReleaseSettings();
    }
}
