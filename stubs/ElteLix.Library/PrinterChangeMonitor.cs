// Stand-in for ElteLix.Library's PrinterChangeMonitor (FindFirst/NextPrinterChangeNotification): reports the job
// changes of the in-memory spooler for the printers being monitored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteLix.Library
{
    public class PrinterChangeMonitor : IDisposable
    {
        private readonly Dictionary<string, JobNotifyField[]> monitoredPrinters = new Dictionary<string, JobNotifyField[]>(StringComparer.OrdinalIgnoreCase);

        public PrinterChangeMonitor()
        {
            InMemorySpooler.JobChanged += OnJobChanged;
        }

        public event EventHandler<PrintJobInformationChangeEventArgs> PrintJobInformationChange;

        public void StartMonitoringPrinter(string printerName, PrinterChanges changes, PrinterNotifyField[] printerFields, JobNotifyField[] jobFields)
        {
            if (!InMemorySpooler.HasPrinter(printerName))
                throw new PSException("The printer '" + printerName + "' does not exist.");
            lock (monitoredPrinters)
                monitoredPrinters[printerName] = jobFields ?? new JobNotifyField[0];
        }

        public void StopMonitoringPrinter(string printerName)
        {
            lock (monitoredPrinters)
                monitoredPrinters.Remove(printerName);
        }

        /// <summary>Reports every job of the monitored printers again, as a refreshed notification does.</summary>
        public void RefreshMonitoring()
        {
            string[] printerNames;
            lock (monitoredPrinters)
                printerNames = monitoredPrinters.Keys.ToArray();
            foreach (string printerName in printerNames.Where(InMemorySpooler.HasPrinter))
            {
                foreach (PrintJobInformation job in InMemorySpooler.ListJobs(printerName))
                    OnJobChanged(printerName, job);
            }
        }

        private void OnJobChanged(string printerName, PrintJobInformation job)
        {
            JobNotifyField[] fields;
            lock (monitoredPrinters)
            {
                if (!monitoredPrinters.TryGetValue(printerName, out fields))
                    return;
            }
            if (fields.Contains(JobNotifyField.Status))
                PrintJobInformationChange?.Invoke(this, new PrintJobInformationChangeEventArgs(printerName, job.JobId, JobNotifyField.Status, job));
        }

        public void Dispose()
        {
            InMemorySpooler.JobChanged -= OnJobChanged;
            lock (monitoredPrinters)
                monitoredPrinters.Clear();
        }
    }
}
