// Stand-in for the Windows print spooler: printers, drivers and queued jobs kept in memory. The PrinterInformation,
// PrintJobInformation and PrinterChangeMonitor stand-ins read and change it; a host or test fills it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteLix.Library
{
    public static class InMemorySpooler
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, PrinterInformation> printers = new Dictionary<string, PrinterInformation>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, DriverInformation> drivers = new Dictionary<string, DriverInformation>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, List<PrintJobInformation>> queues = new Dictionary<string, List<PrintJobInformation>>(StringComparer.OrdinalIgnoreCase);
        private static int lastJobId;

        /// <summary>Raised after a job is added, changes status or is deleted, with the queue name and the job as it now is.</summary>
        internal static event Action<string, PrintJobInformation> JobChanged;

        public static void AddPrinter(PrinterInformation printer)
        {
            lock (sync)
            {
                printers[printer.QualifiedPrinterName] = printer.Clone();
                if (!queues.ContainsKey(printer.QualifiedPrinterName))
                    queues[printer.QualifiedPrinterName] = new List<PrintJobInformation>();
            }
        }

        public static void AddDriver(DriverInformation driver)
        {
            lock (sync)
                drivers[driver.Name] = driver;
        }

        /// <summary>Queues a job on a printer and returns the job ID the spooler gave it.</summary>
        public static int AddJob(string printerName, PrintJobInformation job)
        {
            PrintJobInformation added;
            lock (sync)
            {
                PrinterInformation printer = GetPrinter(printerName);
                added = job.Clone();
                added.JobId = ++lastJobId;
                added.PrinterName = printer.UnqualifiedPrinterName;
                added.QualifiedName = printer.QualifiedPrinterName;
                queues[printer.QualifiedPrinterName].Add(added);
                added = added.Clone();
            }
            JobChanged?.Invoke(added.QualifiedName, added);
            return added.JobId;
        }

        public static void SetJobStatus(string printerName, int jobId, PrintJobStatus status)
        {
            PrintJobInformation changed;
            lock (sync)
            {
                PrintJobInformation job = GetJob(printerName, jobId);
                job.Status = status;
                changed = job.Clone();
            }
            JobChanged?.Invoke(changed.QualifiedName, changed);
        }

        internal static void DeleteJob(string printerName, int jobId)
        {
            PrintJobInformation deleted;
            lock (sync)
            {
                PrintJobInformation job = GetJob(printerName, jobId);
                queues[GetPrinter(printerName).QualifiedPrinterName].Remove(job);
                job.Status |= PrintJobStatus.Deleted;
                deleted = job.Clone();
            }
            JobChanged?.Invoke(deleted.QualifiedName, deleted);
        }

        internal static bool HasPrinter(string printerName)
        {
            lock (sync)
                return printers.ContainsKey(printerName);
        }

        internal static PrinterInformation FindPrinter(string printerName)
        {
            lock (sync)
                return GetPrinter(printerName).Clone();
        }

        internal static List<PrinterInformation> ListPrinters()
        {
            lock (sync)
                return printers.Values.Select(p => p.Clone()).ToList();
        }

        internal static DriverInformation FindDriver(string driverName)
        {
            lock (sync)
            {
                if (driverName == null || !drivers.TryGetValue(driverName, out DriverInformation driver))
                    throw new PSException("The printer driver '" + driverName + "' is not installed.");
                return driver;
            }
        }

        internal static PrintJobInformation FindJob(string printerName, int jobId)
        {
            lock (sync)
                return GetJob(printerName, jobId).Clone();
        }

        internal static List<PrintJobInformation> ListJobs(string printerName)
        {
            lock (sync)
                return queues[GetPrinter(printerName).QualifiedPrinterName].Select(j => j.Clone()).ToList();
        }

        private static PrinterInformation GetPrinter(string printerName)
        {
            if (printerName == null || !printers.TryGetValue(printerName, out PrinterInformation printer))
                throw new PSException("The printer '" + printerName + "' does not exist.");
            return printer;
        }

        private static PrintJobInformation GetJob(string printerName, int jobId)
        {
            PrintJobInformation job = queues[GetPrinter(printerName).QualifiedPrinterName].FirstOrDefault(j => j.JobId == jobId);
            if (job == null)
                throw new PSException("The job " + jobId + " does not exist in the queue '" + printerName + "'.");
            return job;
        }
    }
}
