/*
 * Fills two embedded XML templates, one describing the print job and one describing the printer,
 * and passes them to a hosted profiler task. It then reads toner figures and policy results back
 * from the XML the task returns. Any toner values found are appended as integer job attributes to
 * the optional IPP collection. A missing service, a disabled policy or any exception produces an
 * empty PolicyResults, so the caller can go on printing. The static Pj, Pr, Jc and Lp namespaces
 * are combined with local names to address every element read or written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using Beacon.Contracts;
using Microsoft.Extensions.Logging;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp;
using ElteLix.PrintAgent.Interop;
using FendeNor.Library.Helpers.Models;
using FendeNor.Modules.Print.Interop;
using FendeNor.Modules.Print.Beacon;

namespace FendeNor.Modules.Print.Blueprint
{
    public class PolicyIntegration
    {
        private readonly IFendeNorServiceClient _fendeNorServiceClient;
        private readonly ILogger<PolicyIntegration> _logger;

        /// <summary>
        /// Defines the XML content to pass to the Blueprint profiler as the print job details
        /// </summary>
        private const string BpPrintJobResource = "FendeNor.Modules.Print.Blueprint.PrintJob.xml";
        /// <summary>
        /// Defines the XML content to pass to the Blueprint profiler as the details about the device
        /// </summary>
        private const string BpLogicalPrinterResource = "FendeNor.Modules.Print.Blueprint.LogicalPrinter.xml";

        public PolicyIntegration(IFendeNorServiceClient fendeNorServiceClient, ILogger<PolicyIntegration> logger)
        {
            _fendeNorServiceClient = fendeNorServiceClient ?? throw new ArgumentNullException(nameof(fendeNorServiceClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The jobId argument is parsed as an unsigned integer, so a non-numeric or negative value
        /// throws and ends in the empty result from the catch block.
        /// </summary>
        public PolicyResults ApplyPolicyToJob(string desktopUser, Job beaconJob, string documentName, string pdfFile, string jobId,
            string printerName, IppAttributeCollection ippAttributes = null)
        {
            try
            {
                _logger.LogInformation($"[ApplyPolicyToJob] Applying policy for print job user {beaconJob.User.Name}");

                // Return an empty, not null object if the service not installed
                ITaskMasterController taskController;
                // Creating the controller can throw when its COM class is not registered, and that
                // case is handled the same way as a missing hosted task.
                try
                {
                    taskController = new TaskMasterControllerClass();
                }
                catch (Exception)
                {
                    taskController = null;
                }

                var fendeNorTask = taskController?.GetHostedTask("ElteLix.ProfilerControlTask");
                if (fendeNorTask == null)
                {
                    _logger.LogInformation("Could not obtain hosted 'ElteLix.ProfilerControlTask'.");
                    return (new PolicyResults());
                }

                // If the hosted task does not implement IPrintPolicyService, this cast throws, and
                // the outer catch returns an empty result.
                var fendeNorProfilerTask = (IPrintPolicyService)fendeNorTask;
                if (fendeNorProfilerTask == null ||
                    !fendeNorProfilerTask.IsPolicyEnabled)
                {
                    return (new PolicyResults());
                }

                XDocument printJobTemplate;
                // The templates are loaded fresh on each call, so the values filled in below
                // change only this call's copy.
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(BpPrintJobResource))
                {
                    if (resourceStream == null)
                        throw new ApplicationException($"Resource file '{BpPrintJobResource}' not found.");
                    printJobTemplate = XDocument.Load(resourceStream);
                }

                XDocument printerTemplate;
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(BpLogicalPrinterResource))
                {
                    if (resourceStream == null)
                        throw new ApplicationException($"Resource file '{BpLogicalPrinterResource}' not found.");
                    printerTemplate = XDocument.Load(resourceStream);
                }

                var userAccount = beaconJob.User.Name;
                var userDomain = beaconJob.User.Domain;

                // The "s" format gives a sortable date-time with no zone suffix, so the local and
                // UTC strings differ only by the offset applied.
                var dt = DateTime.Now;
                var localDateTime = dt.ToString("s");
                dt = DateTime.UtcNow;
                var utcDateTime = dt.ToString("s");

                // FileInfo.Length throws when the file does not exist, which also leads to the
                // empty result.
                var pdfSize = new FileInfo(pdfFile)?.Length ?? 0;

                // Fill out the template with the job details
                var tPrintJob = printJobTemplate.Element(Pj + "PrintJob");
                // Element returns null when the template lacks a name, and the following Value
                // assignment then throws into the outer catch.
                var tJobGuid = tPrintJob.Element(Pj + "JobGuid");
                tJobGuid.Value = beaconJob.Identifier.ToString();
                tPrintJob.Element(Pj + "MachineName").Value = Environment.MachineName;
                tPrintJob.Element(Pj + "UserName").Value = userAccount;
                tPrintJob.Element(Pj + "UserDomainName").Value = userDomain;
                tPrintJob.Element(Pj + "JobName").Value = documentName;
                var jobSize = tPrintJob.Element(Pj + "JobSize");
                // Adding 1023 before the integer division rounds any partial kilobyte up, so 1
                // byte gives 1, 1024 gives 1, 1025 gives 2 and 0 gives 0.
                var pdfSizeKb = (pdfSize + 1023) / 1024;  // Rounded up
                jobSize.Value = pdfSizeKb.ToString();
                tPrintJob.Element(Pj + "JobFileName").Value = pdfFile;
                tPrintJob.Element(Pj + "JobTimeLocal").Value = localDateTime;
                tPrintJob.Element(Pj + "JobTimeUtc").Value = utcDateTime;

                var tJobContents = tPrintJob.Element(Jc + "JobContents");
                var tCopyLine = tJobContents.Element(Jc + "JobCopyLines").Element(Jc + "CopyLine");
                // The flags are joined with commas, so a duplex landscape job is sent as
                // "Duplex,Landscape", and a job with neither flag is sent as an empty string.
                var copyAttributes = new List<string>();
                if (beaconJob?.Contents?.Duplex == true) copyAttributes.Add("Duplex");
                if (beaconJob.Contents.Orientation == Orientation.Landscape) copyAttributes.Add("Landscape");
                if (beaconJob.Contents.Orientation == Orientation.Portrait) copyAttributes.Add("Portrait");

                tCopyLine.Element(Jc + "PaperSize").Value = beaconJob?.Contents?.PaperSize ?? "";
                tCopyLine.Element(Jc + "PaperDimensions").Value = "";
                tCopyLine.Element(Jc + "Attributes").Value = string.Join(",", copyAttributes);
                // Counts that are missing are written as empty strings rather than as zero.
                tCopyLine.Element(Jc + "Sheets").Value = beaconJob?.Contents?.Counts?.Sheets?.ToString() ?? "";
                tCopyLine.Element(Jc + "PagesBW").Value = beaconJob?.Contents?.Counts?.PagesBW?.ToString() ?? "";
                tCopyLine.Element(Jc + "PagesColor").Value = beaconJob?.Contents?.Counts?.PagesColor?.ToString() ?? "";
                tCopyLine.Element(Jc + "PagesBlank").Value = "0";

                var tJobOriginals = tJobContents.Element(Jc + "JobOriginals");
                tJobOriginals.Value = beaconJob?.Contents?.Counts?.Pages?.ToString() ?? "";
                var tJobCopies = tJobContents.Element(Jc + "JobCopies");
                tJobCopies.Value = beaconJob?.Contents?.Counts?.Copies?.ToString() ?? "";
                tJobContents.Element(Jc + "JobFinishing").Value = beaconJob?.Contents?.FinishingOptions ?? "";

                // Fill in the template for the device
                var tPrinter = printerTemplate.Element(Lp + "LogicalPrinter");
                tPrinter.Element(Lp + "PrinterName").Value = printerName;
                var exeVer = Assembly.GetExecutingAssembly().GetName().Version;
                // The first and last transaction dates both receive the same current UTC time.
                tPrinter.Element(Lp + "FirstTransactionDate").Value = utcDateTime;
                tPrinter.Element(Lp + "LastTransactionDate").Value = utcDateTime;
                tPrinter.Element(Lp + "DriverName").Value = Product.DriverName;
                tPrinter.Element(Lp + "DriverCompanyName").Value = Product.Manufacturer;
                tPrinter.Element(Lp + "DriverName").Value = Product.DriverName;
                // The assembly version is formatted as major.minor.build.revision.
                tPrinter.Element(Lp + "DriverFileVersion").Value = $"{exeVer}";
                tPrinter.Element(Lp + "DriverFileDescription").Value = Product.Name;

                // A session identifier is required for the profiler
                var invokingSessionId = (uint)Process.GetCurrentProcess().SessionId;

                // Make the call to process the print job
                var userDomainDetails = desktopUser?.Split('\\');
                // For "a\b" the first part, "a", becomes the invoking user and "b" the invoking
                // domain. Without a backslash, the whole string becomes the user and the domain
                // stays null.
                var invokingUser = userDomainDetails.Length > 0 ? userDomainDetails[0] : null;
                var invokingDomain = userDomainDetails.Length > 1 ? userDomainDetails[1] : null;

                var processedJob = fendeNorProfilerTask.ApplyPolicyToIppJob(printJobTemplate.ToString(), printerTemplate.ToString(), true, 
                    invokingDomain, invokingUser, invokingSessionId, false, uint.Parse(jobId));
                
                _logger.LogDebug($"ProcessedJob = {processedJob}");

                // If the response root is not a PrintJob element in the Pj namespace, this is
                // null, every lookup below yields null, and an empty result is returned.
                var processedPrintJob = XDocument.Parse(processedJob).Element(Pj + "PrintJob");
                var toner = processedPrintJob?.Element(Pj + "Toner");
                var tonerSaving = toner?.Element(Pj + "Saving")?.Value;
                var tonerCoverage = toner?.Element(Pj + "Coverage")?.Value;
                // int.Parse throws on a non-integer value. If the saving attribute was already
                // added and the coverage value then fails to parse, the collection keeps the
                // saving attribute even though an empty result is returned.
                if (tonerSaving != null && ippAttributes != null)
                {
                    ippAttributes.Add(new IppAttribute(IppAttributeTag.Job, IppAttributeTag.Integer, 
                        "smi14524-toner-saving", new []{ int.Parse(tonerSaving) }));
                }
                if (tonerCoverage != null && ippAttributes != null)
                {
                    ippAttributes.Add(new IppAttribute(IppAttributeTag.Job, IppAttributeTag.Integer, 
                        "smi14524-toner-coverage", new []{ int.Parse(tonerCoverage) }));
                }

                // Parse the response
                var resultsXml = processedPrintJob?.Element(Pr + "PolicyResults");
                if (resultsXml == null) return (new PolicyResults());

                // Parse the results
                var serializer = new XmlSerializer(typeof(PolicyResults));
                // The PolicyResults element is deserialized directly, so its child names and
                // namespace must match the attributes on the PolicyResults class.
                var policyResults = serializer.Deserialize(resultsXml.CreateReader()) as PolicyResults;

                return policyResults;
            }
            catch (Exception ex)
            {
                // Dont' stop print processing on failure
                _logger.LogError($"Failed to process policy, continuing print - {ex.Message}");
                // Every exception becomes an empty result, with only the message logged.
                return (new PolicyResults());
            }
        }

        // Give XML document name spaces a short name
        static readonly XNamespace Pj = @"http://www.evritro.com/OutputManagement/PrintJob";
        static readonly XNamespace Pr = @"http://www.evritro.com/OutputManagement/Policy";
        static readonly XNamespace Jc = @"http://www.evritro.com/OutputManagement/JobContents";
        static readonly XNamespace Lp = @"http://www.evritro.com/OutputManagement/LogicalPrinter";
    }

}
