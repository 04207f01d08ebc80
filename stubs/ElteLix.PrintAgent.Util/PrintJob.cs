// Stand-in for the clientless agent's PrintJob: the print job as the cloud sends it.
namespace ElteLix.PrintAgent.Util
{
    public class PrintJob
    {
        public string Id { get; set; }
        public string DocumentName { get; set; }
        public string UserName { get; set; }
        /// <summary>The device the job is released to.</summary>
        public string TargetDevice { get; set; }
        /// <summary>Where the job's print data is: a file path or a file, http or https URL.</summary>
        public string DataUrl { get; set; }
    }
}
