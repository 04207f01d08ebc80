// Stand-in for the clientless agent's RxJob: a job received from the web API.
namespace ElteLix.PrintAgent.Util
{
    public class RxJob : Job
    {
        public bool RequiresCgwrap { get; set; }
    }
}
