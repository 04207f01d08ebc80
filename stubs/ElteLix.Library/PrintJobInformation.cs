// Stand-in for ElteLix.Library's PrintJobInformation (GetJob/EnumJobs/SetJob): answers from the in-memory spooler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElteLix.Library
{
    public class PrintJobInformation
    {
        public int JobId { get; set; }
        public string PrinterName { get; set; }
        public string QualifiedName { get; set; }
        public PrintJobStatus Status { get; set; }
        public string DocumentName { get; set; }
        public string UserName { get; set; }
        public string UserDomainName { get; set; }
        public DateTime SubmittedUtc { get; set; }
        public int TotalPages { get; set; }
        public int PagesPrinted { get; set; }
        public long Size { get; set; }
        public string DataType { get; set; }
        public DevMode DevMode { get; set; } = new DevMode();
        public bool AttributeInfoIsValid { get; set; }
        public int AttributeInfoPagesPerSide { get; set; }
        public int AttributeInfoPageOrderFlags { get; set; }

        public static PrintJobInformation GetPrintJobInformation(string printerName, int jobId, bool logError)
        {
            try
            {
                return InMemorySpooler.FindJob(printerName, jobId);
            }
            catch (Exception exception) when (logError)
            {
                Log.ReportError("[PrintJobInformation.GetPrintJobInformation] {0}", exception.Message);
                throw;
            }
        }

        /// <summary>Up to <paramref name="count"/> jobs of the queue, from position <paramref name="first"/> in queue order.</summary>
        public static ICollection<PrintJobInformation> ListPrintJobs(string printerName, int first, int count)
        {
            return InMemorySpooler.ListJobs(printerName).Skip(first).Take(count).ToList();
        }

        public void Delete()
        {
            InMemorySpooler.DeleteJob(QualifiedName, JobId);
        }

        /// <summary>
        /// Asks the driver whose configuration module is given for the job's layout. The stand-in needs the module to
        /// be there and takes the pages-per-side and page-order values the job was queued with.
        /// </summary>
        public void QueryJobAttributes(string configFile)
        {
            if (!File.Exists(configFile))
                throw new FileNotFoundException("The driver configuration module was not found.", configFile);
            AttributeInfoIsValid = true;
        }

        internal PrintJobInformation Clone() => (PrintJobInformation)MemberwiseClone();
    }
}
