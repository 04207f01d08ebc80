// Stand-in for ElteLix.SecurePullPrint.Interfaces.UserInfo (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Interfaces
{
    /// <summary>What the service keeps about a signed-in user.</summary>
    public class UserInfo
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string RefreshToken { get; set; }
        public bool HasPin { get; set; }
    }
}
