// Stand-in for the clientless agent's Job: a print job handed to the job processors.
namespace ElteLix.PrintAgent.Util
{
    public class Job
    {
        public PrintJob PrintJob { get; set; }

        /// <summary>Hands the job to the job processors.</summary>
        public void PreProcess() => JobProcessorContext.Instance.Enqueue(this);
    }
}
