/*
 * Defines the job record that passes through printing, plus helpers that log failures with the job
 * as a prefix and map a failure to a job state. LocalPrintJob keeps the local state and the
 * printer-side state separately, and both start at Pending. It also carries the connection and the
 * cancellation token used for every device call.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute.Extensions;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Extensions;
using Evritro.Printing.Ipp.Message;
using FendeNor.Library.Ipp.Services;
using System.Threading;
using Attribute = Evritro.Printing.Ipp.Attribute;

namespace FendeNor.Library.Ipp.Models
{
    public static class LocalPrintJobExtensions
    {
        public static void LogJobError(this ILogger logger, LocalPrintJob localPrintJob, string message, params object[] args)
        {
            logger.LogError($"[Job: {localPrintJob}] {message}", args);
        }

        public static void LogJobError(this ILogger logger, LocalPrintJob localPrintJob, Exception exception, string message, params object[] args)
        {
            logger.LogError(exception, $"[Job: {localPrintJob}] {message}", args);
        }

        public static void LogJobError(this ILogger logger, LocalPrintJob localPrintJob, IppResponseMessage response, string message, params object[] args)
        {
            // A non-blank first status message is appended after the status name; a null response
            // falls back to ServerErrorInternalError for that name.
            var firstStatusMessage = response.GetStatusMessages().FirstOrDefault();
            if (string.IsNullOrWhiteSpace(firstStatusMessage))
            {
                logger.LogError($"[Job: {localPrintJob}] {message}; [{(response?.StatusCode ?? IppStatusCode.ServerErrorInternalError).GetDisplayName()}]", args);
            }
            else
            {
                logger.LogError($"[Job: {localPrintJob}] {message}; [{(response?.StatusCode ?? IppStatusCode.ServerErrorInternalError).GetDisplayName()}; {firstStatusMessage}]", args);
            }
        }

        public static IppJobState GetErrorJobState(this LocalPrintJob localPrintJob)
        {
            // A null JobAttributes, a missing operation-group keyword attribute or a blank value
            // all yield the default abort-job.
            var jobAttributesErrorActionKeyword = localPrintJob.JobAttributes?
                .FindAttribute("job-error-action", IppAttributeTag.Operation, IppAttributeTag.Keyword)?
                .GetValueAt<Keyword>(0).Value;
            string errorAction = string.IsNullOrWhiteSpace(jobAttributesErrorActionKeyword) ? "abort-job" : jobAttributesErrorActionKeyword;

             // The comparison ignores case, so ABORT-JOB gives Cancelled, while any other action,
             // such as hold, gives Pending.
             return StringComparer.OrdinalIgnoreCase.Equals(errorAction, "abort-job")
                ? IppJobState.Cancelled
                : IppJobState.Pending;
        }
    }

    public class LocalPrintJob
    {
        public int JobId { get; set; } = 0;
        public Attribute.IppAttributeCollection JobAttributes { get; set; } = null;
        public string DocumentLocation { get; set; } = null;
        /// <summary>
        /// PrintJob assigns this only while it is still null, so the earliest failure message is
        /// kept.
        /// </summary>
        public string OutputDeviceJobStateMessage { get; set; } = null;
        public IppJobState JobState { get; set; } = IppJobState.Pending;
        public string RequestingUserName { get; set; } = null;
        public IppJobState OutputDeviceJobState { get; set; } = IppJobState.Pending;
        
        public PrinterConnection PrinterConnection { get; set; } = null;

        /// <summary>
        /// Used as the log prefix, so each log line shows the id, the local state and the
        /// printer-side state.
        /// </summary>
        public override string ToString()
        {
            return $"{JobId}:{JobState.GetDisplayName()}; {OutputDeviceJobState.GetDisplayName()}";
        }

        public CancellationToken CancellationToken { get; set; }
    }

    public class PrinterConnection
    {
        public OutputDevice OutputDevice { get; set; }
    }
}
