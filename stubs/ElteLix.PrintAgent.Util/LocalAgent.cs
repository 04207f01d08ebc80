// Stand-in for the clientless agent's LocalAgent: the components (job processors) this agent runs.
using System.Linq;

namespace ElteLix.PrintAgent.Util
{
    public static class LocalAgent
    {
        public static string[] Components => JobProcessorContext.Instance.Processors.ToArray();
    }
}
