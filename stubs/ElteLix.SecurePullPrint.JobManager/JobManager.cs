// Stand-in for ElteLix.SecurePullPrint.JobManager.JobManager (maker's library, not in the repository): the held
// jobs of this machine; the repository's files call none of its members.
namespace ElteLix.SecurePullPrint.JobManager
{
    public class JobManager : IJobManager
    {
    }
}
