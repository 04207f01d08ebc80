// Stand-in for ElteLix.SecurePullPrint.JobManager.IJobManager (maker's library, not in the repository). The
// repository's files only hand it to the cloud connector; none of its members are called.
namespace ElteLix.SecurePullPrint.JobManager
{
    public interface IJobManager
    {
    }
}
