// Stand-in for ElteLix.SecurePullPrint.Core.AuthenticationProvider (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>How users of secure release sign in.</summary>
    public enum AuthenticationProvider
    {
        None,
        OpenId
    }
}
