// Stand-in for ElteLix.Library's PrintJobInformationChangeEventArgs: one job field change reported by a printer change monitor.
using System;

namespace ElteLix.Library
{
    public class PrintJobInformationChangeEventArgs : EventArgs
    {
        public PrintJobInformationChangeEventArgs(string printerName, int jobId, JobNotifyField changedField, PrintJobInformation changedInfo)
        {
            PrinterName = printerName;
            JobId = jobId;
            ChangedField = changedField;
            ChangedInfo = changedInfo;
        }

        public string PrinterName { get; }

        public int JobId { get; }

        public JobNotifyField ChangedField { get; }

        /// <summary>The job as it stands after the change.</summary>
        public PrintJobInformation ChangedInfo { get; }
    }
}
