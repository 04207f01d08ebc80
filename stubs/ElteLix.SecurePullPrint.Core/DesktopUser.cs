// Stand-in for ElteLix.SecurePullPrint.Core.DesktopUser (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>A user logged on to a desktop session.</summary>
    public class DesktopUser
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public int SessionId { get; set; }
    }
}
