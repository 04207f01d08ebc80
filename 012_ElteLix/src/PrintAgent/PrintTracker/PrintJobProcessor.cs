/*
 * Turns a Windows print job into a composite batch XML file and a copy of its spool file, both in
 * the tracker spool directory. ProcessJob is the entry point. It looks up the printer, builds the
 * spool path from the printer's spool directory and the job ID, and skips zero-length spool files.
 * Otherwise it calls CaptureJob and then signals a named global event. CaptureJob refreshes the
 * shared job tag, resolves the user name and domain, and writes the batch under a temporary name
 * before renaming it. Jobs whose document name ends with the tag still get a batch, but with no
 * print job element and no spool copy.
 */
extern alias Agent;
using ElteLix.Library;
using Agent::ElteLix.PrintAgent.Interop;
using ElteLix.PrintAgent.PrintTracker.Resources;
using ElteLix.PrintScout.Common;
using ElteLix.Shared.PrintTracker.Library;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ElteLix.PrintAgent.PrintTracker
{
    internal class PrintJobProcessor
    {
        /// <summary>
        /// Mutable state shared across jobs: handlers of RefreshJobTag may replace it before each
        /// capture, and a null or empty value means no job counts as tagged.
        /// </summary>
        private string jobTag;
        private readonly IUserDomainRetriever userDomainRetriever = new UserDomainRetriever();
        private string trackerSpoolDirectory;
        private XmlWriterSettings xmlWriterSettings;
        /// <summary>
        /// The list order matters, because the first plugin that returns a non-blank user name ends
        /// the search.
        /// </summary>
        private System.Collections.Generic.IList<IJobUserNamePlugin> jobUserNamePlugins;

        public PrintJobProcessor(string trackerSpoolDirectory, string jobTag)
        {
            this.jobTag = jobTag;
            // Every batch file and spool copy is written under the directory returned by this
            // validator.
            this.trackerSpoolDirectory = ZeroImpactPrinterProcessor.ValidateTrackerSpoolDirectory(trackerSpoolDirectory);
            xmlWriterSettings = ZeroImpactPrinterProcessor.JobBatchFileXmlWriterSettings();
            // Plugins are loaded once per processor from the Plugins\Profiler folder beside the
            // executing assembly.
            string pluginFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins\\Profiler");
            jobUserNamePlugins = PluginHelper.LoadPlugins<IJobUserNamePlugin>(pluginFolder);
        }

        public event EventHandler<PrintJobEventArgs> PrintJobProcessed;

        public event EventHandler<PrintJobEventArgs> PrintJobProcessingError;

        /// <summary>
        /// Raised synchronously, unlike the other two events, so a handler can change JobTag in the
        /// arguments before CaptureJob reads it back.
        /// </summary>
        public event EventHandler<RefreshJobTagEventArgs> RefreshJobTag;

        private void CaptureJob(PrintJobInformation printJobInfo, PrinterInformation printerInfo, string spoolFileName)
        {
            Log.ReportDebug(10, "[PrintJobProcessor.CaptureJob] Spool file name: '{0}'.", spoolFileName);
            Log.ReportDebug(10, "[PrintJobProcessor.CaptureJob] TotalPages={0} PagesPrinted={1}.", printJobInfo.TotalPages, printJobInfo.PagesPrinted);
            // Throws before any file is written; ProcessJob catches the exception and raises
            // PrintJobProcessingError.
            EnsureSpoolFileExists(spoolFileName);
            RefreshJobTagEventArgs e = new RefreshJobTagEventArgs(jobTag);
            this.OnRefreshJobTag(e);
            // Keeps the refreshed tag for this job and for later ones.
            jobTag = e.JobTag;
            bool isTaggedJob = this.ProcessJobTag(printJobInfo);
            // The domain is looked up only when the job has none; PJL content read later may still
            // override it.
            printJobInfo.UserDomainName = printJobInfo.UserDomainName ?? userDomainRetriever.GetUserDomain(printJobInfo.UserName, true);
            // Plugins read the original Windows spool file, because the copy has not been made
            // yet.
            ProcessJobUserName(printJobInfo, spoolFileName);
            // Despite the log message, a tagged job is not dropped here: processing goes on and
            // writes a batch holding only the logical printer data.
            if (isTaggedJob)
            {
                Log.ReportInfo("[PrintJobProcessor.CaptureJob] Ignoring job with ID {0} for printer '{1}'.", printJobInfo.JobId, printJobInfo.QualifiedName);
            }
            string profilerTempFileExtension = SR.ProfilerTempFileExtension;
            string profilerCompositeBatchFileExtension = SR.ProfilerCompositeBatchFileExtension;
            string profilerSpoolFileExtension = SR.ProfilerSpoolFileExtension;
            PrintJobInfo printJobElement = null;
            // One GUID names every file for the job, e.g. <spool dir>\<guid> plus the spool, temp
            // or batch extension.
            Guid jobGuid = Guid.NewGuid();
            string jobFileBase = Path.Combine(trackerSpoolDirectory, jobGuid.ToString());
            string spoolCopyFileName = jobFileBase + profilerSpoolFileExtension;
            if (!isTaggedJob)
            {
                printJobElement = new PrintJobInfo(printJobInfo, spoolCopyFileName, jobGuid);
                Log.ReportDebug(5, "[PrintJobProcessor.CaptureJob] Informing PrintAgent of Job {0} at device {1}", jobGuid.ToString(), printJobInfo.PrinterName);
                // The device monitor is told about the job before the spool copy and batch file
                // exist, and only for untagged jobs.
                IDeviceMonitorService deviceMonitorService = (IDeviceMonitorService)new TaskMasterControllerClass().GetHostedTask("ElteLix.ProfilerControlTask");
                deviceMonitorService.StartMonitoringJob(printJobInfo.PrinterName, jobGuid.ToString());
            }
            // The submission time is converted from UTC to local time for the logical printer
            // data.
            LogicalPrinterInfo logicalPrinterAdditions = new LogicalPrinterInfo(printerInfo, printJobInfo.SubmittedUtc.ToLocalTime());
            // Attributes are queried only when the setting is on and the printer has a known
            // driver, whose config file is passed along.
            if (Settings.QueryJobAttributes && logicalPrinterAdditions.Driver != null)
            {
                Log.ReportDebug(10, "[PrintJobProcessor.CaptureJob] Querying attributes for job ID {0} for printer '{1}'.", printJobInfo.JobId, printJobInfo.QualifiedName);
                printJobInfo.QueryJobAttributes(logicalPrinterAdditions.Driver.ConfigFile);
            }
            if (!isTaggedJob)
            {
                // Overwrites any existing copy; PJL extraction then reads this copy, not the
                // Windows spool file.
                File.Copy(spoolFileName, spoolCopyFileName, true);
                var pjlContentExtractor = new PjlContentExtractor(spoolCopyFileName, message => Log.ReportDebug(10, message), null, 1048576);

                pjlContentExtractor.ExtractIfEnabled(printJobInfo.DocumentName, out var pjlUser, out var pjlDomain, out var pjlDocumentName);

                // Each PJL value replaces the current one only when it is non-null, so a null PJL
                // user keeps the plugin or Windows user name.
                printJobInfo.DocumentName = pjlDocumentName ?? printJobInfo.DocumentName;
                printJobInfo.UserName =  pjlUser ?? printJobInfo.UserName;
                printJobInfo.UserDomainName = pjlDomain ?? printJobInfo.UserDomainName;
            }
            string tempBatchFileName = jobFileBase + profilerTempFileExtension;
            string batchFileName = jobFileBase + profilerCompositeBatchFileExtension;
            try
            {
                // CreateNew makes the open fail if the temporary file already exists, and
                // FileShare.None keeps other readers out while it is written.
                using (FileStream fileStream = File.Open(tempBatchFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, xmlWriterSettings))
                    {
                        // Layout: a CompositeBatch root holding a LogicalPrinterBatch element
                        // followed by a PrintJobBatch element, each opened and closed in that
                        // order.
                        xmlWriter.WriteStartElement("CompositeBatch", "http://www.evritro.com/OutputManagement/CompositeBatch");
                        xmlWriter.WriteAttributeString("Composite", "true");
                        xmlWriter.WriteAttributeString("Version", "3.1");
                        xmlWriter.WriteStartElement("LogicalPrinterBatch", "http://www.evritro.com/OutputManagement/LogicalPrinterBatch");
                        xmlWriter.WriteAttributeString("Version", "3.1");
                        logicalPrinterAdditions.WriteXml(xmlWriter);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteStartElement("PrintJobBatch", "http://www.evritro.com/OutputManagement/PrintJobBatch");
                        xmlWriter.WriteAttributeString("Version", "3.1");
                        // This is null for tagged jobs, which leaves PrintJobBatch empty.
                        if (printJobElement != null)
                        {
                            printJobElement.WriteXml(xmlWriter);
                        }
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                    }
                }
                // Runs after the writer and stream are disposed, so a file with the batch
                // extension appears only once the XML is fully written and closed.
                File.Move(tempBatchFileName, batchFileName);
                if (printJobElement != null)
                {
                    Log.ReportDebug(5, "[PrintJobProcessor.CaptureJob] Captured job ID {0} ('{1}') with GUID '{2}' for user '{3}' to file '{4}'.  Spool file: '{5}'.", printJobInfo.JobId, printJobInfo.DocumentName, printJobElement.JobGuid, printJobInfo.UserName, batchFileName, spoolFileName);
                }
            }
            catch (Exception ex)
            {
                // On any failure the spool copy and temporary file are deleted without throwing,
                // and the exception is rethrown to ProcessJob.
                Log.ReportError("An error occurred while writing the temporary composite batch file '{0}': {1}", tempBatchFileName, ex.Message);
                Log.ReportException(ex);
                Log.ReportWarning("Deleting temporary composite batch file '{0}' and spool file '{1}'.", tempBatchFileName, spoolCopyFileName);
                FileOperations.DeleteFileNoThrow(spoolCopyFileName);
                FileOperations.DeleteFileNoThrow(tempBatchFileName);
                throw;
            }
        }

        private static void EnsureSpoolFileExists(string spoolFileName)
        {
            if (!File.Exists(spoolFileName))
            {
                throw new FileNotFoundException(string.Format(CultureInfo.CurrentCulture, SR.ErrorSpoolFileNotFound, Path.GetFileName(spoolFileName), Path.GetDirectoryName(spoolFileName)), spoolFileName);
            }
        }

        private static string GetJobSpoolFileName(PrintJobInformation printJobInfo, PrinterInformation printerInfo)
        {
            // Both arguments are checked here, before the path is built from them.
            if (printJobInfo == null)
            {
                throw new ArgumentNullException("printJobInfo");
            }
            if (printerInfo == null)
            {
                throw new ArgumentNullException("printerInfo");
            }
            return GetJobWindowsSpoolFileName(printJobInfo, printerInfo);
        }

        private static string GetJobWindowsSpoolFileName(PrintJobInformation printJobInfo, PrinterInformation printerInfo)
        {
            // Combines the printer's spool directory with the job ID formatted by the resource
            // pattern in invariant culture.
            return Path.Combine(printerInfo.SpoolDirectory, string.Format(CultureInfo.InvariantCulture, SR.JobSpoolFileNameFormat, printJobInfo.JobId));
        }
        protected virtual void OnPrintJobProcessed(PrintJobEventArgs e)
        {
            // Handlers run asynchronously, so ProcessJob does not wait for them.
            EventHelper.InvokeAsync(PrintJobProcessed, this, e);
        }
        protected virtual void OnPrintJobProcessingError(PrintJobEventArgs e)
        {
            EventHelper.InvokeAsync(PrintJobProcessingError, this, e);
        }

        protected virtual void OnRefreshJobTag(RefreshJobTagEventArgs e)
        {
            EventHelper.Invoke(RefreshJobTag, this, e);
        }

        /// <summary>
        /// Never throws except on a null argument: any other exception is logged and turned into
        /// PrintJobProcessingError. PrintJobProcessed also fires for jobs skipped as zero-sized.
        /// </summary>
        public void ProcessJob(PrintJobInformation printJobInfo)
        {
            if (printJobInfo == null)
            {
                throw new ArgumentNullException("printJobInfo");
            }
            Log.ReportDebug(10, "[PrintJobProcessor.ProcessJob] Processing job with ID {0} for printer '{1}'.", printJobInfo.JobId, printJobInfo.QualifiedName);
            try
            {
                PrinterInformation printerInformation = PrinterInformation.GetPrinterInformation(printJobInfo.QualifiedName);
                string jobSpoolFileName = GetJobSpoolFileName(printJobInfo, printerInformation);
                // Computes the same spool path as the line above; a missing file passes this check
                // and then fails in CaptureJob.
                if (ShouldCaptureJob(printJobInfo, printerInformation))
                {
                    CaptureJob(printJobInfo, printerInformation, jobSpoolFileName);
                    // Signalled only after the batch file has been renamed into place.
                    FireNewPrintJobGlobalEvent();
                }
                Log.ReportDebug(10, "[PrintJobProcessor.ProcessJob] Processed job with ID {0} for printer '{1}'.", printJobInfo.JobId, printJobInfo.QualifiedName);
                this.OnPrintJobProcessed(new PrintJobEventArgs(printJobInfo.QualifiedName, printJobInfo.JobId));
            }
            catch (Exception exception)
            {
                Log.ReportError("[PrintJobProcessor.ProcessJob] Error: {0}", exception.Message);
                Log.ReportException(exception);
                this.OnPrintJobProcessingError(new PrintJobEventArgs(printJobInfo.QualifiedName, printJobInfo.JobId));
            }
        }

        private void FireNewPrintJobGlobalEvent()
        {
            try
            {
                // Modify rights are enough to call Set. If no process has created the named event,
                // the method returns quietly.
                if (!System.Threading.EventWaitHandleAcl.TryOpenExisting("Global\\ElteLix-NewPrintJob",
                    System.Security.AccessControl.EventWaitHandleRights.Modify, out var eventWaitHandle))
                {
                    return;
                }
                eventWaitHandle.Set();
                // Disposing closes only this process's handle to the event.
                eventWaitHandle.Dispose();
            }
            catch (Exception exception)
            {
                // The error is logged and swallowed so that a signalling failure does not turn a
                // captured job into a processing error.
                Log.ReportError("[PrintJobProcessor.FireNewPrintJobGlobalEvent] Ignore Error: {0}", exception.Message); 
            }
        }

        private bool ProcessJobTag(PrintJobInformation jobInfo)
        {
            bool isTagged = false;
            if (!string.IsNullOrEmpty(jobTag))
            {
                Log.ReportDebug(10, "[PrintJobProcessor.ProcessJobTag] Using job tag '{0}'.", jobTag);
                // Ordinal and case-sensitive: with tag "#x", "Report#x" is tagged but "Report#X"
                // is not.
                isTagged = jobInfo.DocumentName.EndsWith(jobTag, StringComparison.Ordinal);
            }
            return isTagged;
        }
        
        private void ProcessJobUserName(PrintJobInformation printJobInfo, string spoolFileName)
        {
            // Each plugin gets a fresh read-only stream, so every plugin starts reading at offset
            // zero.
            foreach(var jobUserNamePlugin in jobUserNamePlugins)
            {
                using (FileStream inputStream = new FileStream(spoolFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    string userNameFromPlugin = jobUserNamePlugin.GetUserName(inputStream);
                    if(!string.IsNullOrWhiteSpace(userNameFromPlugin))
                    {
                        Log.ReportDebug(10, "[PrintJobProcessor.ProcessJobUserName] Replacing job user name '{0}' with '{1}'.", printJobInfo.UserName, userNameFromPlugin);
                        printJobInfo.UserName = userNameFromPlugin;
                        return;
                    }
                }
            }
        }

        private static bool ShouldCaptureJob(PrintJobInformation printJobInfo, PrinterInformation printerInfo)
        {
            bool shouldCaptureJob = true;
            string jobWindowsSpoolFileName = GetJobWindowsSpoolFileName(printJobInfo, printerInfo);
            // Only an existing empty file causes a skip; a missing file returns true here.
            if (File.Exists(jobWindowsSpoolFileName) && new FileInfo(jobWindowsSpoolFileName).Length == 0L)
            {
                Log.ReportWarning("[PrintJobProcessor.ShouldCaptureJob] Ignoring job with ID {0} for printer '{1}' because the spool file '{2}' is zero sized.", new object[]
                {
                    printJobInfo.JobId,
                    printJobInfo.QualifiedName,
                    jobWindowsSpoolFileName
                });
                shouldCaptureJob = false;
            }
            return shouldCaptureJob;
        }
    }
}
