/*
 * Drives one local job to a printer. It caches the device's connection URI and attributes, then
 * fetches the printer attributes again and chooses among the IPP operations the printer reports.
 * Validate-Job runs first when offered, then Create-Job followed by Send-Document, or Print-Job as
 * the fallback, and the job is monitored while its state stays non-terminal. The job attributes
 * sent are a whitelisted copy of the local ones, split into operation and job-template groups.
 * Failures set the printer-side state from job-error-action and return it, and the final state is
 * written to JobState.
 */
using Evritro.Printing.Ipp;
using FendeNor.Library.Ipp.Models;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Attribute = Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Message;
using Evritro.Printing.Ipp.Standard.PrinterDescription;
using System.Threading;
using Evritro.Printing.Ipp.Attribute.Extensions;

namespace FendeNor.Library.Ipp.Services
{
    public class PrintJob
    {
        private readonly ILogger<PrintJob> _logger;

        public PrintJob(ILogger<PrintJob> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Each BeginPrintDocumentReleaseAsync call overwrites this, so it holds only the most
        /// recent job.
        /// </summary>
        public LocalPrintJob Job;
        public async Task BeginPrintDocumentReleaseAsync(LocalPrintJob localPrintJob)
        {
            Job = localPrintJob;
            _logger.LogInformation($"[Job {Job}]");

            OutputDevice outputDevice = Job.PrinterConnection.OutputDevice;
            // The connection URI and attributes are filled only when unset, so a device reused
            // across jobs keeps its earlier values.
            outputDevice.ConnectionUri = outputDevice.ConnectionUri ?? Job.PrinterConnection.OutputDevice.Uri;
            outputDevice.Attributes = outputDevice.Attributes ?? await Job.PrinterConnection.OutputDevice.GetAttributesAsync(OutputDevice.PrinterAttributes, Job.CancellationToken).ConfigureAwait(false);
            Job.JobState = await PrintDocumentAsync(Job).ConfigureAwait(false);
        }

        private async Task<IppJobState> PrintDocumentAsync(LocalPrintJob localPrintJob)
        {
            // Attributes are fetched afresh here even when the device already has cached ones.
            IppAttributeCollection printerAttributes = await localPrintJob.PrinterConnection.OutputDevice.GetAttributesAsync(OutputDevice.PrinterAttributes, localPrintJob.CancellationToken).ConfigureAwait(false);
            if (printerAttributes == null)
            {
                _logger.LogJobError(localPrintJob, "Failed to get attributes '" + string.Join(",", OutputDevice.PrinterAttributes) + "' from printer.");
                localPrintJob.OutputDeviceJobState = localPrintJob.GetErrorJobState();
                // The ?? keeps a message set earlier and supplies this text only when none exists.
                localPrintJob.OutputDeviceJobStateMessage = localPrintJob.OutputDeviceJobStateMessage ?? "Failed to get attributes '" + string.Join(",", OutputDevice.PrinterAttributes) + "' from printer.";
                return localPrintJob.OutputDeviceJobState;
            }

            IppOperation[] operationsSupported = printerAttributes.GetOperationsSupported().Supported;
            IppAttributeCollection jobAttributes = GetJobAttributes(localPrintJob.JobAttributes);

            // A false validation result ends the job with whatever OutputDeviceJobState currently
            // holds.
            if (operationsSupported.Contains(IppOperation.ValidateJob))
            {
                _logger.LogDebug($"[Job {localPrintJob}] Validating job with printer", localPrintJob.PrinterConnection.OutputDevice);
                if(!await localPrintJob.PrinterConnection.OutputDevice.ValidateJobAsync(localPrintJob, jobAttributes, localPrintJob.CancellationToken).ConfigureAwait(false))
                {
                    return localPrintJob.OutputDeviceJobState;
                }
            }

            IppJobState jobState;
            if (operationsSupported.Contains(IppOperation.CreateJob))
            {
                jobState = await localPrintJob.PrinterConnection.OutputDevice.CreateJobAsync(localPrintJob, jobAttributes, localPrintJob.CancellationToken).ConfigureAwait(false);
                // Comparing below Cancelled uses the IPP job-state order, where pending,
                // pending-held, processing and processing-stopped come before canceled, aborted
                // and completed, so Send-Document runs only for a job still active after
                // Create-Job.
                if(jobState < IppJobState.Cancelled)
                {
                    // The stream factory opens DocumentLocation with FileMode.Open on a
                    // thread-pool thread, so a missing file raises FileNotFoundException from the
                    // factory.
                    jobState = await localPrintJob.PrinterConnection.OutputDevice.SendDocumentAsync(localPrintJob, jobAttributes, async request => await Task.Run(() => new FileStream(localPrintJob.DocumentLocation, FileMode.Open)).ConfigureAwait(false), localPrintJob.CancellationToken).ConfigureAwait(false);
                }
            }
            else if (operationsSupported.Contains(IppOperation.PrintJob))
            {
                jobState = await localPrintJob.PrinterConnection.OutputDevice.PrintJobAsync(localPrintJob, jobAttributes, async request => await Task.Run(() => new FileStream(localPrintJob.DocumentLocation, FileMode.Open)).ConfigureAwait(false), localPrintJob.CancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Reached when neither Create-Job nor Print-Job is listed; the failure state again
                // comes from job-error-action.
                _logger.LogJobError(localPrintJob, "Printer does support required operations");
                localPrintJob.OutputDeviceJobState = localPrintJob.GetErrorJobState();
                localPrintJob.OutputDeviceJobStateMessage = localPrintJob.OutputDeviceJobStateMessage ?? "Printer did not report 'operations-supported'.";
                return localPrintJob.OutputDeviceJobState;
            }

            if (jobState < IppJobState.Cancelled)
            {
            jobState = await localPrintJob.PrinterConnection.OutputDevice.MonitorJobAsync(localPrintJob, localPrintJob.CancellationToken).ConfigureAwait(false);
            }

            // This checks the local JobState, not the returned jobState, and sends Cancel-Job to
            // the device whenever it is Cancelled.
            if (localPrintJob.JobState == IppJobState.Cancelled)
            {
                await localPrintJob.PrinterConnection.OutputDevice.CancelJobAsync(localPrintJob, localPrintJob.CancellationToken).ConfigureAwait(false);
            }

            return jobState;
        }

        /// <summary>
        /// Example: local attributes job-name, copies and foo yield job-name in the operation group
        /// followed by copies in the job group; foo is dropped because it is in neither list.
        /// </summary>
        private static IppAttributeCollection GetJobAttributes(IppAttributeCollection attributes)
        {
            IppAttributeCollection ippAttributeCollection = new IppAttributeCollection();
            return ippAttributeCollection.CopyAttributesFrom(GetJobOperationAttributes(attributes), null, null, default(IppAttributeTag), (c, a) => c.Add(a)).CopyAttributesFrom(GetJobTemplateAttributes(attributes), null, null, default(IppAttributeTag), (c, a) => c.Add(a));
        }

        private static readonly string[] JobOperationAttributes = { "job-name", "job-password", "job-password-encryption", "job-priority" };
        private static IppAttribute[] GetJobOperationAttributes(IppAttributeCollection ippAttributes)
        {
            return new IppAttributeCollection().CopyAttributesFrom(ippAttributes, JobOperationAttributes).Select(a => { a.SetGroupTag(IppAttributeTag.Operation); return a; }).ToArray();
        }

        /// <summary>
        /// Only these names are forwarded as job-template attributes, so adding a name here sends
        /// it to the printer.
        /// </summary>
        private static readonly string[] JobTemplateAttributes = { "copies","finishings", "finishings-col", "job-account-id", "job-accounting-user-id", "media", "media-col", "multiple-document-handling", "orientation-requested", "page-ranges", "print-color-mode", "print-quality", "sides", "smi14524-toner-saving", "smi14524-toner-coverage" };
        private static IppAttribute[] GetJobTemplateAttributes(IppAttributeCollection ippAttributes)
        {
            return new IppAttributeCollection().CopyAttributesFrom(ippAttributes, JobTemplateAttributes).Select(a => { a.SetGroupTag(IppAttributeTag.Job); return a; }).ToArray();
        }
    }
}
