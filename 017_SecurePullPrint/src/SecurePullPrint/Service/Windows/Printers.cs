/*
 * Manages the Windows print queues behind secure pull printing and direct printing: it creates,
 * detects, renames, tags and removes them, and installs the drivers, ports and port monitor they
 * depend on. Which of four creation paths the secure queue takes (local IPP server, IPP PDF
 * driver, driver ZIP installer, or a NUL: port for listing) is decided from registry settings and
 * the Windows version, and the same decision is used again to find that queue later. Direct print
 * queues are linked to their DirectPrinter records by a JSON tag stored with the queue, which
 * DetectDirectPrint reads back. On older Windows versions, CreateIppDirectPrintQueue saves a
 * DevMode snapshot that ApplyIppQueueConfiguration later restores before it applies new options.
 * One lock object keeps secure-queue detection and creation apart within one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Evritro.Mps.PpdParser;
using Evritro.Mps.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Service;
using ElteLix.SecurePullPrint.Service.Extensions;
using ElteLix.SecurePullPrint.Service.OsSpecific;
using ElteLix.SecurePullPrint.Service.Utils;
using PrnInstallLibrary;

namespace SecurePullPrint.Service.Windows
{
    /// <summary>
    /// Handles the creation and deletion of Secure Pull Print queues (and associated ports).
    /// </summary>
    public class Printers : IPrinters
    {
        /// <summary>
        /// Registry subkey and value names under a printer's key. RegMpsManagedQueue holds the tags
        /// for managed queues and the DevMode snapshot, and RegPrinterDriverData holds the tag for
        /// WFH queues. DetectDirectPrint reads both, so renaming either one would stop existing
        /// queues from being found.
        /// </summary>
        public const string RegPrinterDriverData = "PrinterDriverData";
        public const string RegMpsManagedQueue = "MPS-ManagedQueue";
        public const string DevModeSnapshot = "DevModeSnapshot";
        public const string DirectPrintTag = "DirectPrintTag";
        public const string FendeNorTag = "FendeNorTag";

        #region Public interface

        /// <summary>
        /// Computed again on every read and never cached, so each access lists printers and can
        /// block on the lock that queue creation holds.
        /// </summary>
        public bool IsPrintQueueInstalled => TestPrintQueueIsInstalled();

        /// <summary>
        /// Detects the IPP PDF driver by an exact, case-insensitive match against the local driver
        /// names. Several creation and listing paths depend on this check.
        /// </summary>
        public bool PdfDriverInstalled()
        {
            return NativePrinter.GetLocalPrinterDriverNames().Any(x => string.Equals(x, "Evritro IPP FendeNor Driver", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Does nothing if the driver is already present. After installing, it checks again and
        /// throws if the driver still can't be found, so callers either get an installed driver or
        /// an exception.
        /// </summary>
        public void InstallPdfDriver()
        {
            if (PdfDriverInstalled())
            {
                return;
            }

            // The installation folder is taken to be the parent of the application base directory.
            // The trailing backslash is trimmed first; without that, GetParent would return the
            // base directory itself instead of its parent.
            var target = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'))?.FullName;
            if (target == null)
            {
                throw new Exception("Failed to get PrintScout installation path");
            }
            var ippDriverTool = Path.Combine(target, "IppDriverTool.exe");

            // Waits up to 10 seconds for Windows Installer to become idle before running the tool,
            // so the install doesn't collide with an MSI operation already in progress. This
            // blocks the calling thread.
            MsiHelper.WaitForMsiIdleAsync(TimeSpan.FromSeconds(10), default(CancellationToken)).Wait();
            // RunExe throws if the tool runs longer than 10 minutes or exits with a non-zero code,
            // so the check below runs only after a clean exit.
            RunExe(ippDriverTool, "/IppDriverInstall");

            if (!PdfDriverInstalled())
            {
                // If this fails, the reason is output on the commandline log of each RunExe call.
                throw new Exception("Unable to install Evritro Ipp driver, log path available on the RunExe commandline log");
            }
        }

        /// <summary>
        /// Try to detect if print queue exists
        /// Can also detect multi-function or direct print queues
        /// </summary>
        /// <returns>true if a queue is found</returns>
        private bool TestPrintQueueIsInstalled()
        {
            // Uses the same lock as CreateSecureQueue, so a queue that is only partly created is
            // never reported as installed. Any exception, including one from the lookup, is logged
            // and reported as false.
            lock (_lockObj)
            {
                try
                {
                    var name = GetInstalledFendeNorQueue(true);
                    if (!string.IsNullOrEmpty(name))
                    {
                        return true;
                    }
                }
                catch (Exception x)
                {
                    Logger.LogError(x, $"[Printers.TestPrintQueueIsInstalled] Exception caught while querying print queue - {x.Message}");
                }
            }
            return false;
        }

        /// <summary>
        /// Only turns the IppSecureQueueEnabled setting into the PDF driver path when the driver is
        /// actually installed; otherwise it logs and returns false, and the caller falls back to
        /// the driver ZIP path.
        /// </summary>
        private bool ShouldSecureQueueUseIppPdfDriver()
        {
            var ippSecureQueueEnabled = ServiceLocator.Registry.IppSecureQueueEnabled;
            if (ippSecureQueueEnabled && !PdfDriverInstalled())
            {
                Logger.Log($"[Printers.ShouldSecureQueueUseIppPdfDriver] IppSecureQueueEnabled detected but PdfDriver not installed. Return false.");
                ippSecureQueueEnabled = false;
            }
            return ippSecureQueueEnabled;
        }

        /// <summary>
        /// Each port type identifies secure queues in its own way. V4 and LocalSpl look for
        /// printers on a fixed port, IppPdf looks for printers on the IPP driver, and Ipp looks for
        /// printers carrying the managed-queue tag on an adaptive port. Any other value throws
        /// NotSupportedException.
        /// </summary>
        private IEnumerable<string> ListSecureQueues(PrinterPortType printerPortType)
        {
            if (printerPortType == PrinterPortType.V4)
            {
                var portName = "NUL:";

                Logger.Log($"[Printers.GetSecureQueues] List secure queues using v4 port '{portName}'...");
                // Queues that carry a direct print tag are removed from the result, so direct
                // print queues sharing the same port are never treated as secure queues.
                return NativePrinter.FindPrintersUsingPort(portName).Where(x => DetectDirectPrint(x) == null);
            }
            if (printerPortType == PrinterPortType.LocalSpl)
            {
                var portName = "SecureDeliveryPort";
                Logger.Log($"[Printers.GetSecureQueues] List secure queues using port '{portName}'...");
                return NativePrinter.FindPrintersUsingPort(portName).Where(x => DetectDirectPrint(x) == null);
            }
            if (printerPortType == PrinterPortType.IppPdf)
            {
                Logger.Log($"[Printers.GetSecureQueues] List secure queues using IPP driver...");
                // Filtered twice: direct print queues are dropped, and only queues whose
                // OutputDevice is empty or points at the local service count as secure. Other
                // queues using the same driver are therefore left out.
                return NativePrinter.FindPrintersUsingDriver("Evritro IPP FendeNor Driver")
                    .Where(x => DetectDirectPrint(x) == null)
                    .Where(IsIppPdfSecureQueue);
            }
            if (printerPortType == PrinterPortType.Ipp)
            {
                Logger.Log($"[Printers.GetSecureQueues] List secure queues using local ipp server...");
                // This path selects queues by the managed-queue tag and keeps only those on an
                // adaptive port; it applies no direct print filter.
                return NativePrinter.FindPrintersUsingFendeNorTag(RegMpsManagedQueue, FendeNorTag, null).Where(x => NativePrinter.TryDetectAdaptivePort(x) != null);
            }
            throw new NotSupportedException($"{printerPortType} not supported");
        }

        /// <summary>
        /// The precedence works like this. Windows Protected Print, the local IPP server setting,
        /// ARM64, or IPP enabled on 24H2 or later each select Ipp. Otherwise an enabled IPP setting
        /// with the driver installed selects IppPdf, and everything else selects LocalSpl. For
        /// example, on 23H2 x64 with IPP enabled and no driver, the result is LocalSpl.
        /// </summary>
        private PrinterPortType GetSecureQueuePortType()
        {
            var ippSecureQueueEnabled = ServiceLocator.Registry.IppSecureQueueEnabled;
            var useLocalIppServer = ServiceLocator.Registry.UseLocalIppServer;
            return ServiceLocator.Registry.IsWindowsProtectedPrintEnabled().GetValueOrDefault() || useLocalIppServer || Utilities.IsWindowsOnArm64
                   || (ippSecureQueueEnabled && Utilities.IsWin11_24H2OrHigher)
                ? PrinterPortType.Ipp
                : ShouldSecureQueueUseIppPdfDriver()
                    ? PrinterPortType.IppPdf
                    : PrinterPortType.LocalSpl;
        }

        /// <summary>
        /// Create FendeNor print queue.
        ///
        /// First deletes any existing print queue of this name before creating it afresh.
        /// </summary>
        public void CreateQueue()
        {
            var osQueueName = Settings.FendeNorerName;
            // The port type is fixed once before the recovery action runs. If the action is
            // retried, it uses the same creation path.
            var portType = GetSecureQueuePortType();
            Logger.Log($"[Printers.CreateSecureQueue] Name='{osQueueName}' Type='{portType}' ");
            // CreateSecureQueue deletes any existing queue of this name first. After creation,
            // users whose saved default pointed at the secure printer get that default restored.
            QueueRecovery.RunQueueAction(Settings.FendeNorerName, () =>
            {
                CreateSecureQueue(Settings.FendeNorerName, portType: portType);
                if (portType == PrinterPortType.IppPdf)
                {
                    // Ensure ipp options for non-windows print server
                    var ippQueueConfiguration = ServiceLocator.Registry.IppSecureQueueOptions;
                    Logger.Log($"[Printer.CreateQueue] Apply IppQueueConfiguration '{ippQueueConfiguration}'");
                    // IPP options are applied only on the PDF driver path. The other paths either
                    // use the local IPP server or install their own driver, so they skip this
                    // step.
                    _ippQueueHelper.ApplyIppSecureQueueOptions(osQueueName, ippQueueConfiguration, true);
                }

                RestoreUsersDefaultPrinters();
            });
        }

        public void CleanUpOrphanIppPorts()
        {
            // Adaptive IPP ports are only handled on Windows 11; on earlier versions this returns
            // without doing anything.
            if (!Utilities.IsWin11)
            {
                // Windows 10 not supported
                return;
            }

            Logger.LogVerbose($"[Printers.CleanUpOrphanIppPorts] ...");

            var printerInfo2s = NativePrinter.GetLocalPrinters();
            // Port names are compared case-insensitively, so a printer whose port name differs
            // only in case still protects that port from deletion.
            var portsInUse = printerInfo2s.Select(x => x.pPortName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var ipps = NativePrinter.ListAdaptivePort();
            var displayOrphans = ipps.Where(x => !portsInUse.Contains(x.PortName));
            foreach (var orphan in displayOrphans.Where(x => x.DeviceUrl?.Contains("//127.0.0.1") ?? false).ToList())
            {
                var ok = NativePrinter.DeleteAdaptivePort(orphan.PortName);
                Logger.LogVerbose($"[Printers.CleanUpOrphanIppPorts] Cleanup port with uri '{orphan.DeviceUrl}', Result:{ok}");
            }
        }

        /// <summary>
        /// Validates the record, works out a unique OS name, tells the caller that name through
        /// onOsQueueNamePrepared, then creates and configures the queue inside QueueRecovery, with
        /// the direct print tag written last. The printer object is changed in place: DisplayName
        /// and OsQueueName are both set.
        /// </summary>
        public void CreateIppDirectPrintQueue(DirectPrinter printer, IPpdBuilder ppdBuilder, Action<DirectPrinter> onOsQueueNamePrepared = null)
        {
            #region Validate arguments

            // A null printer is caught here as well, because printer?.QueueName is null and fails
            // the whitespace check.
            if (string.IsNullOrWhiteSpace(printer?.QueueName))
            {
                throw new ArgumentException("QueueName missing", nameof(printer));
            }
            if ((printer.QueueType != DirectPrinterQueueType.Network_ADAPTIVE) && (printer.QueueType != DirectPrinterQueueType.Ipp_Direct))
            {
                throw new ArgumentException("QueueType incorrect", nameof(printer));
            }
            if (printer.QueueId == Guid.Empty)
            {
                throw new ArgumentException("QueueId missing", nameof(printer));
            }

            // On 24H2 or later the local IPP server path needs no PDF driver. Earlier versions
            // can't create the queue without it, so they fail here before anything is changed.
            if (!PdfDriverInstalled() && !Utilities.IsWin11_24H2OrHigher)
            {
                throw new InvalidOperationException($"The IPP driver could not be detected on Windows version 23H3 or earlier");
            }

            #endregion

            // use QueueName as DisplayName
            printer.DisplayName = printer.OsQueueName = GenerateUniqueQueueName(SanitizeQueueName(printer.QueueName), printer.QueueId);
            // Ipp_Direct queues get no local port; Network_ADAPTIVE queues get a port named from
            // the QueueId, which DeleteDirectPrintQueue later works out again to remove that port.
            var localPortName = printer.QueueType == DirectPrinterQueueType.Ipp_Direct ? null : LocalPortNameFromQueueId(printer.QueueId);
            // Called before the queue exists, so the caller can record the final OS name even if
            // creation fails afterwards.
            onOsQueueNamePrepared?.Invoke(printer);

            QueueRecovery.RunQueueAction(printer.OsQueueName, () =>
            {
                // On 24H2 or later the queue points at the local IPP server under
                // SecureDirect/{QueueId}, and the configuration is applied through print ticket
                // defaults, with no PPD and no snapshot.
                if (Utilities.IsWin11_24H2OrHigher)
                {
                    CreateQueueWithLocalIppServer(printer.OsQueueName, printer.QueueId);
                    ApplyIppQueueConfiguration(printer);
                }
                else
                {
                    // The PPD is built before the queue is created. This way a PPD failure throws
                    // before anything is installed.
                    var ppdFile = PpdHelper.GetPpdFile(printer, ppdBuilder, true);
                    CreateQueueWithEvritroPdfDriver(printer.OsQueueName, printer.Description, localPortName);
                    PpdHelper.ApplyPpdFile(printer.OsQueueName, ppdFile, true);
                    // The snapshot is taken after the PPD is applied, so it records the driver
                    // defaults as they are right after the PPD. ApplyIppQueueConfiguration
                    // restores this state before applying options, which stops settings from
                    // earlier configurations from piling up.
                    QueueDevModeTakeSnapshot(printer.OsQueueName, true);

                    // Ipp_Direct queues on this path keep the PPD defaults. Only Network_ADAPTIVE
                    // queues get the stored IPP configuration applied.
                    if (printer.QueueType != DirectPrinterQueueType.Ipp_Direct)
                    {
                        ApplyIppQueueConfiguration(printer);
                    }
                }

                // Tag the print queue with direct print data
                SetDirectPrintTag(printer.OsQueueName, RegMpsManagedQueue, JsonConvert.SerializeObject(printer));
            });

            Logger.Log($"[Printer.CreateDirectPrintQueue] DirectPrint queue created - '{printer.OsQueueName}'");
        }

        /// <summary>
        /// Works on an existing queue found by OsQueueName, and takes the same two queue types that
        /// creation accepts.
        /// </summary>
        public void ApplyIppQueueConfiguration(DirectPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer?.OsQueueName))
            {
                throw new ArgumentException("OsQueueName missing", nameof(printer));
            }
            if ((printer.QueueType != DirectPrinterQueueType.Network_ADAPTIVE) && (printer.QueueType != DirectPrinterQueueType.Ipp_Direct))
            {
                throw new ArgumentException("QueueType incorrect", nameof(printer));
            }

            // A null or blank configuration is treated as the JSON "{}", so it deserializes to an
            // empty configuration instead of null.
            if (Utilities.IsWin11_24H2OrHigher)
            {
                var configurationJson = printer.IppQueueConfiguration;
                var ippQueueConfiguration = JsonConvert.DeserializeObject<IppQueueConfiguration>(string.IsNullOrWhiteSpace(configurationJson) ? "{}" : configurationJson);
                IppPrintPreference.PrintTicketHelper.ApplyDefaults(printer.OsQueueName, ippQueueConfiguration?.SelectedOptions, true);
            }
            else
            {
                // On the older driver path, the queue is first returned to its saved DevMode
                // snapshot and only then given the new options. If no snapshot exists, this is
                // logged and the options go on top of the current settings.
                QueueDevModeRevertSnapshot(printer.OsQueueName, true);
                _ippQueueHelper.ApplyIppQueueConfiguration(printer.OsQueueName, printer.IppQueueConfiguration, true);
            }
            // Per-user preferences are cleared last, so users see the new queue defaults instead
            // of their earlier personal overrides.
            _prnInstaller.ClearQueueUserPreferences(printer.OsQueueName);
        }

        public void EnsureSecureDeliveryPort()
        {
            EnsureSecureDeliveryPortMonitorInstalled();
        }

        /// <summary>
        /// Returns false, without changing anything, if a queue with the sanitized name already
        /// exists. Throws when no supported format fits the installed drivers, and returns true
        /// once the queue is created and tagged.
        /// </summary>
        public bool CreateWfhDirectPrintQueue(DirectPrinter printer, string[] supportedFormats)
        {
            #region Validation
            if (string.IsNullOrWhiteSpace(printer?.QueueName))
            {
                throw new ArgumentException($"{nameof(printer)}");
            }
            if (supportedFormats == null)
            {
                throw new ArgumentNullException(nameof(supportedFormats));
            }
            #endregion

            // Unlike IPP direct queues, the name is only sanitized and not made unique, which is
            // why the existence check below comes next.
            printer.DisplayName = printer.OsQueueName = SanitizeQueueName(printer.QueueName);

            // An existing queue with the same name counts as already created, so calling this
            // again for the same printer returns false instead of replacing it.
            if (NativePrinter.FindPrintersNamed(printer.OsQueueName).Any())
            {
                Logger.Log($"[Printer.CreateWfhDirectPrintQueue] Print queue already exists - '{printer.OsQueueName}'");
                return false;
            }

            // Check WFH settings to prefer the configured Driver
            var portType = default(PrinterPortType?);
            string outputFormat = null;
            // Format choice when the IPP driver is present: PDF is preferred over URF, and URF
            // also records an output format. For example, ["image/urf","application/pdf"] gives
            // IppPdf with no output format, while ["image/urf"] gives IppPdf with "image/urf".
            // Without the driver, any format containing "PCL" selects the driver ZIP path.
            if (PdfDriverInstalled())
            {
                if (supportedFormats.Any(x => x == "application/pdf"))
                {
                    portType = PrinterPortType.IppPdf;
                }
                else if (supportedFormats.Any(x => x == "image/urf"))
                {
                    portType = PrinterPortType.IppPdf;
                    outputFormat = "image/urf";
                }
            }
            else if (supportedFormats.Any(x => x.Contains("PCL")))
            {
                portType = PrinterPortType.LocalSpl;
            }

            if (portType == null)
            {
                throw new NotSupportedException("Current printer driver does not support the printer format.");
            }

            // Create the print queue
            Logger.Log($"[Printer.CreateWfhDirectPrintQueue] Creating DirectPrint queue '{printer.QueueName}' PortType:{portType} OutputFormat:{outputFormat}");
            // Uses the shared PpdBuilder instance, and the PPD is built outside the recovery
            // action, so a PPD failure happens before any queue is touched.
            var ppdFile = PpdHelper.GetPpdFile(printer, PpdBuilder.Instance, true);
            QueueRecovery.RunQueueAction(printer.OsQueueName, () =>
            {
                // The flag is set inside the action before it is serialized, so the stored tag
                // marks this as a WFH queue.
                printer.IsWfh = true;
                CreateSecureQueue(printer.OsQueueName, printer.Description, portType.Value);
                PpdHelper.ApplyPpdFile(printer.OsQueueName, ppdFile, true);

                // Tag the print queue with direct print data
                SetDirectPrintTag(printer.OsQueueName, Printers.RegPrinterDriverData, JsonConvert.SerializeObject(printer));
                // The output format is stored as its own tag value and only when URF was chosen;
                // the PDF and PCL paths leave it unset.
                if (!string.IsNullOrWhiteSpace(outputFormat))
                {
                    NativePrinter.SetPrinterTag(printer.OsQueueName, Printers.RegPrinterDriverData, "OutputFormat", outputFormat);
                }
            });

            Logger.Log($"[Printer.CreateWfhDirectPrintQueue] DirectPrint queue created - '{printer.QueueName}'");
            return true;
        }
        
        /// <summary> Remove a direct print queue. </summary>
        /// <param name="queueName">Print queue name</param>
        /// <returns>True when the queue was removed</returns>
        public bool DeleteDirectPrintQueue(string queueName)
        {
            // Returns false when no queue of this name exists, so deleting the same queue twice is
            // harmless.
            if (!NativePrinter.FindPrintersNamed(queueName).Any())
            {
                Logger.Log($"[Printer.DeleteDirectPrintQueue] Print queue already gone - '{queueName}'");
                return false;
            }
            // The direct print record is read before the queue is deleted, because the tag is
            // looked up by queue name and is needed to find the Network_ADAPTIVE local port.
            var printer = DetectDirectPrint(queueName);

            // Only Network_ADAPTIVE queues have a per-queue local port to remove. An error while
            // deleting that port is logged and ignored, since the queue itself is already gone.
            NativePrinter.DeletePrinter(queueName, true);
            if (printer != null && printer.QueueType == DirectPrinterQueueType.Network_ADAPTIVE)
            {
                try
                {
                    NativePrinter.DeleteLocalPort(LocalPortNameFromQueueId(printer.QueueId));
                }
                catch (Exception e)
                {
                    Logger.Log($"[Printer.DeleteDirectPrintQueue] Ignore local port deletion error '{e.Message}'");
                }
            }

            return true;
        }
        
        /// <summary>
        /// Enumerates all installed direct print queues
        /// </summary>
        public DirectPrinter[] ListDirectPrintQueues()
        {
            // Goes through every local printer and keeps those whose tag can be read, so queues
            // with missing or invalid tags are skipped silently.
            return NativePrinter.ListPrinters().Select(DetectDirectPrint).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// List all the local queues
        /// </summary>
        public IEnumerable<string> ListLocalQueues()
        {
            return NativePrinter.ListPrinters();
        }

        /// <summary>
        /// Detect print queue is created with direct print data.
        /// </summary>
        /// <param name="queueName">Print queue name</param>
        /// <returns>Printer information or null when not found</returns>
        public DirectPrinter DetectDirectPrint(string queueName)
        {
            // The managed-queue tag is checked first, then the WFH location. A queue tagged in
            // both places is therefore read from the managed-queue tag.
            var driverData = NativePrinter.GetPrinterTag(queueName, RegMpsManagedQueue, DirectPrintTag) ?? NativePrinter.GetPrinterTag(queueName, RegPrinterDriverData, DirectPrintTag);
            if (string.IsNullOrEmpty(driverData))
            {
                return null;
            }
            try
            {
                var printer = JsonConvert.DeserializeObject<DirectPrinter>(driverData);
                if (printer != null)
                {
                    // The name from the stored JSON is replaced with the actual OS name. This way
                    // a queue renamed outside this code still reports its current name, and every
                    // queue found here is reported as Active.
                    printer.DisplayName = printer.OsQueueName = queueName;
                    printer.Status = DirectPrinterQueueStatus.Active;
                }
                return printer;
            }
            catch (Exception x)
            {
                Logger.LogError("[Printer.DetectDirectPrint] Return null due to invalid tag value - {0}", x.Message);
                return null;
            }
        }
        
        public void ShareQueue()
        {
            // Runs the Set-Printer cmdlet with the -Shared switch on the secure queue name from
            // Settings.
            using (var powerShell = PowerShell.Create())
            {
                powerShell.AddCommand("Set-Printer")
                    .AddParameter("-Name", Settings.FendeNorerName)
                    .AddParameter("-Shared")
                    .Invoke();
            }
            Logger.LogVerbose("[ShareQueue] Sharing print queue " + Settings.FendeNorerName);
        }
        #endregion

        /// <summary>
        /// Create the mandatory FendeNorer queue.
        /// </summary>
        /// <param name="osQueueName">Print queue name to create</param>
        /// <param name="description">Print queue description</param>
        /// <param name="portType">Port usage type</param>
        private void CreateSecureQueue(string osQueueName, string description = null, PrinterPortType portType = PrinterPortType.LocalSpl)
        {
            // On a print server the secure queue is created only when PrintServerHostSecureQueue
            // is set. When skipped, nothing is created or tagged, and no error is raised.
            if (ServiceLocator.Registry.IsPrintServer && !ServiceLocator.Registry.PrintServerHostSecureQueue)
            {
                Logger.Log($"[Printer.CreateSecureQueue] PrintServer mode detected. Skip");
                return;
            }

            lock (_lockObj)
            {
                // Remove any existing print queue.
                if (NativePrinter.PrinterExists(osQueueName))
                {
                    Logger.Log($"[Printer.CreateSecureQueue] Remove existing print queue '{osQueueName}'");
                    // The port is deleted together with the old queue only when it is an adaptive
                    // port. Shared ports such as NUL: or the secure delivery port stay for other
                    // queues.
                    var deletePort = NativePrinter.TryDetectAdaptivePort(osQueueName) != null;
                    DeleteQueue(osQueueName, deletePort);
                }

                // The IppPdf path checks for the driver again and falls back to the driver ZIP
                // installer if it is missing, so a stale port type still produces a queue.
                if (portType == PrinterPortType.Ipp)
                {
                    CreateQueueWithLocalIppServer(osQueueName);
                }
                else if (portType == PrinterPortType.IppPdf && PdfDriverInstalled())
                {
                    CreateQueueWithEvritroPdfDriver(osQueueName, description);
                }
                else
                {
                    CreateQueueWithDriverZipFile(osQueueName, description);
                }

                // Tag Secure queue
                NativePrinter.SetPrinterTag(osQueueName, RegMpsManagedQueue, Printers.FendeNorTag, "{}");

                Logger.Log($"[Printers.CreateQueue] Printer '{osQueueName}' was created successfully");
            }
        }

        private static void CreateQueueWithLocalIppServer(string osQueueName, Guid? directQueueId = null)
        {
            var queueName = directQueueId == null ? "SecurePullPrinter" : $"SecureDirect/{directQueueId}";
            var ippUrl = $"ipp://127.0.0.1/ipp/print/" + queueName;
            Logger.Log($"[Printer.CreateQueueWithLocalIppServer] Creating queue '{osQueueName}', ippUrl:{ippUrl}");
            var watch = Stopwatch.StartNew();
            // Windows picks the new printer's name, so the returned name may differ from the name
            // that was asked for.
            var (newSpName, newPort) = NativePrinter.AddIppPrinter(ippUrl);
            Logger.Log($"[Printer.CreateQueueWithLocalIppServer] Ipp queue '{newSpName}' created in {watch.Elapsed}. Port:{newPort}");
            // The queue is renamed only when the names differ beyond letter case, which avoids a
            // rename that would only change capitalization.
            if (!string.Equals(newSpName, osQueueName, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Log($"[Printer.CreateQueueWithLocalIppServer] Rename {newSpName} to {osQueueName} ...");
                NativePrinter.RenamePrinter(newSpName, osQueueName);
                Logger.Log($"[Printer.CreateQueueWithLocalIppServer] Renamed to {osQueueName}");
            }

            // The print support app is applied to the finished queue under its final name.
            PrintSupportAppManager.Instance.ApplyPsaToIppQueueAsync(osQueueName, true);
        }

        private static void CreateQueueWithEvritroPdfDriver(string queueName, string description, string localPortName = null)
        {
            Logger.Log($"[Printer.CreateQueueWithEvritroPdfDriver] Creating queue '{queueName}'");
            // Three port outcomes: an explicit local port is added and used, the secure queue
            // without a port gets NUL:, and any other queue uses the driver's own port, which is
            // not added here.
            if (localPortName == null && queueName == Settings.FendeNorerName)
            {
                localPortName = "NUL:";
                Logger.Log($"[Printers.CreateQueueWithEvritroPdfDriver] FendeNorer detected, use '{localPortName}' port");
            }
            if (!string.IsNullOrEmpty(localPortName))
            {
                NativePrinter.AddLocalPort(localPortName);
            }

            // A false result becomes a Win32Exception built from the last Win32 error code.
            if (!NativePrinter.AddPrinter(queueName, PrinterPortType.IppPdf, localPortName ?? "EvritroIPPFendeNorPort", "Evritro IPP FendeNor Driver", "RAW", "WinPrint", description))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Run an executable and wait for it to finish successfully.
        /// </summary>
        private static void RunExe(string exePath, string exeArguments, string workingDirectory = null)
        {
            // UseShellExecute is false, so the file is started directly and the working directory
            // can be set.
            var startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = exeArguments,
                UseShellExecute = false
            };
            if (workingDirectory != null)
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            Logger.Log($"[Printers.RunExe] Executing {startInfo.FileName} {startInfo.Arguments}");
            using (var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Process.Start failed"))
            {
                // Waits at most 600000 ms, which is 10 minutes. Both a timeout and a non-zero exit
                // code throw, so a normal return means the process succeeded.
                if (!process.WaitForExit(600000))
                {
                    throw new Exception("Process did not finish in 10 minutes");
                }
                if (process.ExitCode != 0)
                {
                    throw new Exception($"Process returned error code {process.ExitCode}");
                }
            }
        }

        /// <summary>
        /// Escape a value for use inside a double-quoted command line argument.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Backslashes in front of a quote are doubled and the quote is escaped, so that the
            // Windows argument parser reads back the original text. For example, a"b becomes a\"b,
            // and x\"y becomes x\\\"y.
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled because the caller places a closing quote after the
            // value. For example, C:\dir\ becomes C:\dir\\, so the last backslash doesn't escape
            // that quote.
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        /// <summary>
        /// Create a print queue from the supplied Driver ZIP file.
        /// </summary>
        private void CreateQueueWithDriverZipFile(string queueName, string description)
        {
            // Extract the driver ZIP file
            var driverZip = FindDriverZipFile() ?? throw new InvalidOperationException("Cannot locate installation files.");
            // The port monitor is installed before the driver installer runs, so the port is
            // available when the queue is set up.
            EnsureSecureDeliveryPortMonitorInstalled();
            // Each call extracts into a new random folder, so existing files are overwritten only
            // inside that folder, and the finally block removes the whole folder.
            var extractPath = GetTemporaryDirectory();
            Logger.Log($"[Printers.CreateQueue] Extracting " + driverZip);
            using (var zipFile = new ZipFile(driverZip))
            {
                // A missing zip file can't reach this line, because FindDriverZipFile returning
                // null throws above.
                zipFile.ExtractAll(extractPath, ExtractExistingFileAction.OverwriteSilently);
            }

            // Run the driver installer
            try
            {
                var prnInstaller = Path.Combine(extractPath, "PrnInstall.exe");
                if (!File.Exists(prnInstaller))
                {
                    // No driver installer, may be using an inbox driver
                    return;
                }

                Logger.Log($"[Printers.CreateQueue] Executing " + prnInstaller);

                // For example, a description of Floor 2 and a queue name of Secure give /d "Floor
                // 2" /p "Secure". Without a description, only the /p argument is passed.
                var arguments = string.IsNullOrWhiteSpace(description) ? "" : $"/d \"{EscapeArgument(description)}\" ";
                arguments += $"/p \"{EscapeArgument(queueName)}\"";
                RunExe(prnInstaller, arguments, extractPath);
            }
            finally
            {
                // Remove the extract path
                Utilities.DeleteDirectory(extractPath, true);
            }
        }
        
        /// <summary>
        /// Copies the queue's Default DevMode binary value into the managed-queue subkey as
        /// DevModeSnapshot, which QueueDevModeRevertSnapshot reads later. With dontThrow false, any
        /// exception reaches the caller, because the catch filter doesn't match.
        /// </summary>
        internal void QueueDevModeTakeSnapshot(string printerName, bool dontThrow = false)
        {
            try
            {
                var deviceKey = $@"SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}";

                // If the queue has no Default DevMode yet, no snapshot is written, and a later
                // revert will find nothing to restore.
                var defaultDevMode = ReadRegistryBinary(Microsoft.Win32.Registry.LocalMachine, deviceKey, "Default DevMode");
                if (defaultDevMode == null)
                {
                    Logger.Log($"[Printer.QueueDevModeTakeSnapshot] No 'Default DevMode' key found for '{printerName}'");
                    return;
                }

                // CreateSubKey creates the managed-queue subkey if it is missing and overwrites
                // any earlier snapshot.
                var managedKey = $@"{deviceKey}\{RegMpsManagedQueue}";
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(managedKey, true))
                {
                    key.SetValue(Printers.DevModeSnapshot, defaultDevMode, RegistryValueKind.Binary);
                }

                Logger.Log($"[Printer.QueueDevModeTakeSnapshot] {nameof(DevModeSnapshot)} {defaultDevMode.Length} bytes saved for in '{deviceKey}\\{RegMpsManagedQueue}'");
            }
            catch (Exception x) when (dontThrow)
            {
                Logger.LogError($"[Printer.SnapshotQueueDevmode] Exception: {x.Message}");
            }
        }
        
        /// <summary>
        /// The counterpart of QueueDevModeTakeSnapshot. It writes the saved bytes back as the
        /// queue's DevMode and logs without changing anything when no snapshot exists.
        /// </summary>
        internal void QueueDevModeRevertSnapshot(string printerName, bool dontThrow = false)
        {
            try
            {
                var managedKey = $@"SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}\{RegMpsManagedQueue}";

                var devModeSnapshot = ReadRegistryBinary(Microsoft.Win32.Registry.LocalMachine, managedKey, Printers.DevModeSnapshot);
                if (devModeSnapshot == null)
                {
                    Logger.Log($"[Printer.QueueDevModeRevertSnapshot] No {nameof(Printers.DevModeSnapshot)} value found for '{printerName}'");
                    return;
                }

                NativePrinter.SetDevmode(printerName, devModeSnapshot, false);
            }
            catch (Exception x) when (dontThrow)
            {
                Logger.LogError($"[Printer.QueueDevModeRevertSnapshot] Exception: {x.Message}");
            }
        }


        /// <summary>
        /// Returns null when the key is missing, the value is missing, or the value isn't binary.
        /// Callers treat all three as "no data".
        /// </summary>
        private static byte[] ReadRegistryBinary(RegistryKey hive, string key, string valueName)
        {
            using (var reg = hive.OpenSubKey(key, false))
            {
                return reg?.GetValue(valueName, null) as byte[];
            }
        }
        
        /// <summary>
        /// Locate the driver ZIP file to use.
        /// </summary>
        internal static bool TryGetDriverZipFileName(string driverZipFileName, out string driverZipFullPath)
        {
            // Only the application base directory is searched; the full path is returned through
            // the out parameter even when the file doesn't exist.
            driverZipFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, driverZipFileName);

            if (File.Exists(driverZipFullPath))
            {
                return true;
            }

            return false;
        }

        private static string FindDriverZipFile()
        {
            // A customer-supplied CustomPrinterDriver.zip wins over the standard
            // PrinterDriver.zip, and null means neither file exists.
            return TryGetDriverZipFileName("CustomPrinterDriver.zip", out var driverZip) ? driverZip :
                TryGetDriverZipFileName("PrinterDriver.zip", out driverZip) ? driverZip : null;
        }

        private void EnsureSecureDeliveryPortMonitorInstalled()
        {
            // The monitor DLL is expected next to the executing assembly. If the assembly has no
            // directory, only the file name is passed.
            var driverLocation = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? "", "SecureDeliveryPort.dll");
            NativePrinter.AddPortMonitor("Secure Delivery Port",driverLocation);
        }
        
        /// <summary>
        /// Setup a driver tag that marks this print queue as being able to perform direct printing.
        /// </summary>
        /// <param name="queueName">Queue name</param>
        /// <param name="regKey">Registry parent key</param>
        /// <param name="tag">Tag to set</param>
        private void SetDirectPrintTag(string queueName, string regKey, string tag)
        {
            Logger.Log($"[Printers.SetDirectPrintTag] Tagging queue '{queueName}' with direct print");
            try
            {
                // A Win32 error 0x0709, ERROR_INVALID_PRINTER_NAME, means the queue doesn't exist,
                // so it is rethrown with a message naming the queue that wasn't created. Other
                // errors pass through unchanged.
                NativePrinter.SetPrinterTag(queueName, regKey, DirectPrintTag, tag);
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 0x0709) // ERROR_INVALID_PRINTER_NAME
            {
                throw new Win32Exception($"'{queueName}' not created.", ex);
            }
        }

        /// <summary>
        /// Read the backup file to restore the users default printer.
        /// </summary>
        private void RestoreUsersDefaultPrinters()
        {
            try
            {
                // The backup is a UTF-16 text file with one sid|device entry per line. Lines that
                // don't split into exactly two fields are skipped.
                var fileName = Path.Combine(CoreConfiguration.SpoolerServiceAppDataFolder, "DefaultPrinters.dat");
                if (!File.Exists(fileName))
                {
                    return;
                }

                // Read the backup info
                using (var reader = new StreamReader(fileName, Encoding.Unicode))
                {
                    string inputLine;

                    // The 64-bit view of HKEY_USERS is used so that each user's hive is found
                    // under the SID, whether the user is logged on or the hive is loaded below.
                    using (var userProfilesKey = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64))
                    {
                        var notLoaded = false;

                        while ((inputLine = reader.ReadLine()) != null)
                        {
                            var values = inputLine.Split('|');
                            if (values.Length != 2)
                            {
                                continue;
                            }

                            var sid = values[0];
                            var deviceValue = values[1];

                            Logger.Log($"User '{sid}' default = '{deviceValue}'");

                            // Only users whose saved default names the secure printer are
                            // restored. Other entries are only logged.
                            if (deviceValue.Contains("Evritro Secure Printer"))
                            {
                                var hiveLoaded = false;
                                // If the SID isn't present under HKEY_USERS, the user isn't logged
                                // on and the profile hive must be loaded from disk first.
                                using (var hkeyCurrentUser = userProfilesKey.OpenSubKey(sid ?? "", false))
                                {
                                    if (hkeyCurrentUser == null)
                                    {
                                        Logger.Log($"Need to load registry hive for User '{sid}'");

                                        // The OR makes sure the privileges are requested only
                                        // until one attempt succeeds. After that, later users skip
                                        // the call.
                                        notLoaded = notLoaded || GetHiveLoadPrivileges();

                                        var userProfilesDirectory = GetUserProfilesDirectory(sid);
                                        if (userProfilesDirectory != null)
                                        {
                                            // The profile hive is NTUSER.DAT in the folder given
                                            // by ProfileImagePath. A missing folder or file leaves
                                            // the hive unloaded, and the open below then fails and
                                            // is logged.
                                            var ntuserHive = userProfilesDirectory + @"\NTUSER.DAT";
                                            if (File.Exists(ntuserHive))
                                            {
                                                Logger.Log($"Loading registry hive '{ntuserHive}'");
                                                // The hive is loaded under HKEY_USERS\<sid>, so the
                                                // OpenSubKey call below finds it at the same path as
                                                // a logged-on user's hive. It is unloaded again once
                                                // the default is restored.
                                                var result = NativeMethods.RegLoadKey(unchecked((uint) RegistryHive.Users), sid, ntuserHive);

                                                // A non-zero result is a Win32 error code. That user
                                                // is skipped and the loop goes on with the next
                                                // line.
                                                if (result != 0)
                                                {
                                                    Logger.LogError($"Hive loading failed for user '{sid}' from path '{ntuserHive}' - {result}");
                                                    continue;
                                                }
                                                hiveLoaded = true;
                                            }
                                        }
                                    }
                                }
                                try
                                {
                                    // Opened writable because the Device value may be rewritten. A
                                    // missing key skips the user, and the finally block still
                                    // unloads any hive that was loaded.
                                    using (var windowsMainKey = userProfilesKey.OpenSubKey(sid + @"\Software\Microsoft\Windows NT\CurrentVersion\Windows", true))
                                    {
                                        // Check the registry for the default printer
                                        if (windowsMainKey == null)
                                        {
                                            Logger.LogError($"Could not access sub key of user '{sid}'");
                                            continue;
                                        }

                                        var registryValue = (string) windowsMainKey.GetValue("Device");

                                        // Device is written only when it differs from the
                                        // backed-up value, so running this again changes nothing.
                                        if (registryValue != deviceValue)
                                        {
                                            Logger.Log($"Setting User '{sid}' default to '{deviceValue}'");
                                            windowsMainKey.SetValue("Device", deviceValue);
                                        }
                                    }
                                }
                                finally
                                {
                                    // Only hives loaded by this loop are unloaded; the hives of
                                    // logged-on users are left alone.
                                    if (hiveLoaded)
                                    {
                                        NativeMethods.RegUnLoadKey(unchecked((uint) RegistryHive.Users), sid);
                                    }
                                }
                            }
                        }
                    }
                }

                // Deleted only after every line has been processed. An exception earlier keeps the
                // file, so the next queue creation tries again.
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"[Printers.RestoreUsersDefaultPrinters] Exception caught while restoring defaults - {ex.Message}");
            }
        }

        /// <summary>
        /// Query the directory that a user profile is stored in.
        /// </summary>
        /// <param name="sid">The user sid</param>
        /// <returns>The profile directory or null if not found</returns>
        private string GetUserProfilesDirectory(string sid)
        {
            // Looks up ProfileImagePath under the SID's ProfileList key in the 64-bit view. A
            // missing key, a missing value or an exception all give null.
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var profileListKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid, false))
                {
                    return profileListKey?.GetValue("ProfileImagePath") as string;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"[Printers.GetUserProfilesDirectory] Exception caught - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Grant the FendeNorService privileges to load user hives.
        /// </summary>
        /// <returns>True if successful</returns>
        private static bool GetHiveLoadPrivileges()
        {
            try
            {
                var tokenHandle = 0;
                var restorePrivileges = new NativeMethods.TOKEN_PRIVILEGES();
                var backupPrivileges = new NativeMethods.TOKEN_PRIVILEGES();
                var restoreLuid = new NativeMethods.LUID();
                var backupLuid = new NativeMethods.LUID();

                // Uses a bitwise & instead of && so both lookups always run even if the first
                // fails; the combined result is false if either failed.
                var success = NativeMethods.LookupPrivilegeValue(null, "SeRestorePrivilege", ref restoreLuid) &
                              NativeMethods.LookupPrivilegeValue(null, "SeBackupPrivilege", ref backupLuid);

                restorePrivileges.PrivilegeCount = 1;
                // Attributes 2 is SE_PRIVILEGE_ENABLED. It switches on SeRestorePrivilege and
                // SeBackupPrivilege, which RegLoadKey and RegUnLoadKey require.
                restorePrivileges.Attributes = 2;
                restorePrivileges.Luid = restoreLuid;

                backupPrivileges.PrivilegeCount = 1;
                backupPrivileges.Attributes = 2;
                backupPrivileges.Luid = backupLuid;

                // The token is opened with TOKEN_ADJUST_PRIVILEGES (0x0020) and TOKEN_QUERY
                // (0x0008). The non-short-circuit & runs both adjustments even if opening the
                // token failed.
                success &=  NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), 0x0020 | 0x0008, ref tokenHandle) &
                            NativeMethods.AdjustTokenPrivileges(tokenHandle, 0, ref restorePrivileges, 1024, 0, 0) &
                            NativeMethods.AdjustTokenPrivileges(tokenHandle, 0, ref backupPrivileges, 1024, 0, 0);
                return success;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"[Printers.GetHiveLoadPrivileges] Exception caught - {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// A random name under the PrintScout Temp folder keeps simultaneous extractions apart;
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private string GetTemporaryDirectory()
        {
            // Try to create a folder with a random name
            var extractPath = Path.Combine(CoreConfiguration.PrintScoutAppDataFolder, "Temp", Path.GetRandomFileName());

            Directory.CreateDirectory(extractPath);
            return extractPath;
        }

        /// <summary>
        /// Remove any existing Secure Pull Print Queues.
        /// </summary>
        public void RemoveQueues()
        {
            Logger.Log("[Printers.RemoveQueues] Removing the Secure Pull Print queues...");

            try
            {
                // Covers the LocalSpl, IppPdf and Ipp types but not V4. Each deletion catches its
                // own errors, so one failure doesn't stop the others, and ports are kept because
                // deletePort is false.
                new[] { PrinterPortType.LocalSpl, PrinterPortType.IppPdf, PrinterPortType.Ipp }.SelectMany(ListSecureQueues).ToList().ForEach(osQueueName =>
                {
                    Logger.Log($"[Printers.RemoveQueues] Removing printer '{osQueueName}'...");

                    try
                    {
                        NativePrinter.DeletePrinter(osQueueName, false);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError($"[Printers.RemoveQueues] Ignore exception {e.Message}");
                    }
                });

                // Try removing secure delivery port, ignore errors
                NativePrinter.DeletePortMonitor("Secure Delivery Port");
            }
            catch (Exception x)
            {
                Logger.LogError($"[Printers.RemoveQueues] Exception caught while removing queues - {x.Message}");
            }
        }
        
        /// <summary>
        /// Whether the port is removed is left to the caller. CreateSecureQueue passes true only
        /// for adaptive ports.
        /// </summary>
        public void DeleteQueue(string osQueue, bool deletePort = false)
        {
            NativePrinter.DeletePrinter(osQueue, deletePort);
        }

        /// <summary>
        /// Both fields hold the queue name, and both are null when no secure queue is found, since
        /// the lookup doesn't throw here.
        /// </summary>
        public PrintQueueInfo GetInstalledFendeNorQueueInfo()
        {
            var name = GetInstalledFendeNorQueue(true);
            return new PrintQueueInfo
            {
                Name = name,
                Description = name
            };
        }

        /// <summary>
        /// Check whether any print queue uses the given IPP queue URI as its output device.
        /// </summary>
        /// <param name="ippQueueUri">IPP queue URI</param>
        /// <returns>True when such a print queue exists</returns>
        public bool BlueprintIppQueueExists(string ippQueueUri)
        {
            // Returns false for a null or blank URI without reading the registry.
            if(string.IsNullOrWhiteSpace(ippQueueUri))
            {
                return false;
            }
            // Reads each printer's OutputDevice from the 32-bit registry view and compares it to
            // the URI as an exact, case-sensitive string. It stops at the first match.
            using (var hkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var printerParent = hkey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers", false))
            {
                var printerKeyStrings = printerParent?.GetSubKeyNames() ?? [];
                foreach (var printerKeyString in printerKeyStrings)
                {
                    using (var printerKey = hkey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers\" + printerKeyString, false))
                    {
                        var outputDevice = printerKey?.GetValue("OutputDevice") as string;
                        if(outputDevice == ippQueueUri)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        #region Private methods

        /// <summary>
        /// Get the installed Fendenor queue name.
        /// </summary>
        /// <param name="dontThrow">Prevent exceptions when true</param>
        /// <returns>
        /// The print queue name or pass back null when not found or
        /// an exception occurred
        /// </returns>
        private string GetInstalledFendeNorQueue(bool dontThrow = false)
        {
            // Only the port type currently configured is searched, so a secure queue created under
            // another type isn't found after a setting change.
            try
            {
                // 1. When custom portType, find all printers using it
                var portType = GetSecureQueuePortType();
                // 2. From found printers, detect the print queue by name or tag
                var foundQueues = ListSecureQueues(portType).ToList();
                // The queue with the configured name is preferred; otherwise the first match is
                // taken. For example, ["Other","<configured>"] returns the configured name, and
                // ["Other"] returns "Other".
                var secureQueue = foundQueues.FirstOrDefault(name => name == Settings.FendeNorerName) ?? foundQueues.FirstOrDefault();
                Logger.Log($"[Printers.GetInstalledFendeNorQueueInfo] Found {foundQueues.Count} queues with {portType}. '{secureQueue}' selected.");
                return secureQueue;
            }
            catch (Exception x) when (dontThrow)
            {
                Logger.LogError(x, "[Printers.GetInstalledFendeNorQueue] Return null.");
            }

            return null;
        }

        /// <summary>
        /// Each driver's Id is a hash of customer, name, version, OS and processor, so it stays the
        /// same across calls. The Select is lazy, so Ids are set only when the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<DriverInfo> ListPrintDrivers()
        {
            var customerId = SecurePullPrintIdentity.Current.CustomerId;
            // The DriverInfo objects returned by the installer are changed in place and returned,
            // not copied.
            return _prnInstaller.ListDrivers().Select(d =>
            {
                d.Id = GenerateGuid(customerId + "-" + d.Name + "-" + d.Version + "-" + d.OS + "-" + d.Processor);
                return d;
            });
        }

        /// <summary>
        /// Finds the queue's driver by exact name and throws if it isn't listed. It then builds a
        /// single configuration named after the queue.
        /// </summary>
        public DriverInfo GetQueueDriverInfo(string queueName)
        {
            var driverName = _prnInstaller.GetQueueDriverName(queueName);
            var driver = ListPrintDrivers()?.FirstOrDefault(d => d.Name == driverName) ?? throw new Exception("Driver not find for the queue");
            // Produces the same Id that ListPrintDrivers already set, because GenerateDriverGuid
            // hashes the same string in the same format.
            driver.Id = GenerateDriverGuid(driver);
            var driverConfig = new DriverConfig { Name = queueName };
            // The configuration Id depends on the driver Id and the queue name, so the same driver
            // on two queues gives two distinct, repeatable Ids.
            driverConfig.Id = GenerateConfigGuid(driver, driverConfig);
            driver.Configurations = new DriverConfig[] { driverConfig };

            return driver;
        }

        /// <summary>
        /// Returns the new OS name and updates the printer object only after the rename succeeds
        /// inside the recovery action.
        /// </summary>
        public string UpdateQueueName(DirectPrinter printer, string suggestedNewName)
        {
            Logger.Log($"[Printer.RenameQueue] '{printer.OsQueueName}' -> '{suggestedNewName}'");
            // A name differing only in letter case counts as unchanged, so no rename happens and
            // the current name is returned.
            if (StringComparer.OrdinalIgnoreCase.Equals(printer.OsQueueName, suggestedNewName))
            {
                Logger.Log($"[Printer.RenameQueue] OsQueueName '{printer.OsQueueName}' already up to date.");
                return printer.OsQueueName;
            }

            // The suggested name is sanitized and then made unique using the QueueId, so the final
            // name may differ from the suggestion.
            var osQueueName = SanitizeQueueName(suggestedNewName);
            var uniqueQueueName = GenerateUniqueQueueName(osQueueName, printer.QueueId);

            // The recovery action is keyed by the target name, not the current one.
            QueueRecovery.RunQueueAction(uniqueQueueName, () =>
            {
                NativePrinter.RenamePrinter(printer.OsQueueName, uniqueQueueName);
                printer.DisplayName = printer.OsQueueName = uniqueQueueName;
            });
            return uniqueQueueName;
        }

        /// <summary>
        /// Passes straight to the installer; this class adds only logging.
        /// </summary>
        public void SaveDriver(string driverName, string outputPath)
        {
            Logger.Log($"[Printer.SaveDriver] Saving driver '{driverName}'");
            _prnInstaller.SaveDriver(driverName, outputPath);
        }

        /// <summary>
        /// Passes straight to the installer with the given user account.
        /// </summary>
        public void SaveQueueConfig(string queueName, string outputPath, string userAccountName)
        {
            Logger.Log($"[Printer.SaveQueueConfig] Saving queue config'{queueName}'");
            _prnInstaller.SaveQueueConfig(queueName, outputPath, userAccountName);
        }

        /// <summary>
        /// Only the driver file is passed on; driverInfo is used just for the log line.
        /// </summary>
        public void InstallDriver(DriverInfo driverInfo, string driverFile)
        {
            Logger.Log($"[Printer.InstallDriver] Install driver '{driverInfo.Name}' ...");
            _prnInstaller.InstallDriver(driverFile);
        }

        /// <summary>
        /// Without a config file, the queue is installed from the driver name and port spec. With
        /// one, the saved configuration sets it up instead. Either way, the record is updated and
        /// tagged with the unique name.
        /// </summary>
        public string InstallQueue(DirectPrinter directPrinter, DriverInfo driverInfo, string configFile)
        {
            Logger.Log($"[Printer.InstallQueue] Install queue '{directPrinter.QueueName}' ...");
            var osQueueName = SanitizeQueueName(directPrinter.QueueName);
            var uniqueQueueName = GenerateUniqueQueueName(osQueueName, directPrinter.QueueId);
            QueueRecovery.RunQueueAction(uniqueQueueName, () =>
            {
                // An empty or null config file both mean "no saved configuration".
                if (string.IsNullOrEmpty(configFile))
                {
                    _prnInstaller.InstallQueue(uniqueQueueName, directPrinter.GetPortSpec(), driverInfo.Name);
                }
                else
                {
                    _prnInstaller.InstallQueueWithConfig(uniqueQueueName, configFile, directPrinter.GetPortSpec());
                }
                directPrinter.OsQueueName = directPrinter.DisplayName = uniqueQueueName;
                SetDirectPrintTag(uniqueQueueName, RegMpsManagedQueue, JsonConvert.SerializeObject(directPrinter));
            });
            return uniqueQueueName;
        }

        /// <summary>
        /// Keeps the existing OS name and writes the tag again after the update, so the stored
        /// record matches the queue.
        /// </summary>
        public string UpdateQueue(DirectPrinter directPrinter, DriverInfo driverInfo, string configFile)
        {
            Logger.Log($"[Printer.UpdateQueue] Update queue '{directPrinter.OsQueueName}' ...");
            QueueRecovery.RunQueueAction(directPrinter.OsQueueName, () =>
            {
                if (string.IsNullOrEmpty(configFile))
                {
                    _prnInstaller.UpdateQueue(directPrinter.OsQueueName, directPrinter.GetPortSpec(), driverInfo.Name);
                }
                else
                {
                    _prnInstaller.UpdateQueueWithConfig(directPrinter.OsQueueName, configFile, directPrinter.GetPortSpec());
                }
                SetDirectPrintTag(directPrinter.OsQueueName, RegMpsManagedQueue, JsonConvert.SerializeObject(directPrinter));
            });
            return directPrinter.OsQueueName;
        }

        /// <summary>
        /// Address changes for Network_ADAPTIVE queues only rewrite the tag, since their target
        /// comes from the stored record. Other types get a new port spec, with a null driver so the
        /// driver stays as it is.
        /// </summary>
        public string UpdateQueueAddress(DirectPrinter directPrinter)
        {
            Logger.Log($"[Printer.UpdateQueueAddress] Update queue '{directPrinter.OsQueueName}'...");
            QueueRecovery.RunQueueAction(directPrinter.OsQueueName, () =>
            {
                if (directPrinter.QueueType == DirectPrinterQueueType.Network_ADAPTIVE)
                {
                    Logger.Log($"[Printer.UpdateQueueAddress] Tag ipp queue target for address change");
                }
                else
                {
                    _prnInstaller.UpdateQueue(directPrinter.OsQueueName, directPrinter.GetPortSpec(), null);
                }
                SetDirectPrintTag(directPrinter.OsQueueName, RegMpsManagedQueue, JsonConvert.SerializeObject(directPrinter));
            });
            return directPrinter.OsQueueName;

        }

        /// <summary>
        /// Writes the record as the managed-queue tag without changing the queue. It throws when
        /// the queue doesn't exist, as SetDirectPrintTag does.
        /// </summary>
        public void TagPrinter(DirectPrinter directPrinter)
        {
            Logger.Log($"[Printer.TagPrinter] Tag queue '{directPrinter.OsQueueName}' ...");
            SetDirectPrintTag(directPrinter.OsQueueName, RegMpsManagedQueue, JsonConvert.SerializeObject(directPrinter));
        }

        /// <summary>
        /// Turns a string into a repeatable Guid: the UTF-8 bytes are hashed with SHA-256, and the
        /// first 16 of the 32 hash bytes form the Guid. The same input always gives the same Guid.
        /// </summary>
        private static Guid GenerateGuid(string input)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                return new Guid(hash.Take(16).ToArray());
            }
        }

        /// <summary>
        /// Must keep the exact field order and separators of ListPrintDrivers; otherwise the two
        /// would give different Ids for the same driver.
        /// </summary>
        private static Guid GenerateDriverGuid(DriverInfo driver) => GenerateGuid(
            SecurePullPrintIdentity.Current.CustomerId + "-" +
            driver.Name + "-" +
            driver.Version + "-" +
            driver.OS + "-" +
            driver.Processor);

        /// <summary>
        /// Depends on driver.Id being set first. An unset Id hashes as the empty Guid and gives a
        /// different result.
        /// </summary>
        public Guid GenerateConfigGuid(DriverInfo driver, DriverConfig driverConfig) =>
            GenerateGuid($"{driver.Id}-{driverConfig.Name}");


        private string SanitizeQueueName(string queueName) => Utils.SanitizeQueueName(queueName);

        /// <summary>
        /// Passes OsQueueExists as the collision check, so uniqueness is tested against the current
        /// local printer list.
        /// </summary>
        private string GenerateUniqueQueueName(string osQueueName, Guid hints) => Utils.GenerateUniqueQueueName(osQueueName, hints, OsQueueExists);

        private bool OsQueueExists(string osQueueName)
        {
            // Builds a fresh case-insensitive set of printer names on every call, so it reflects
            // the queues that exist right now.
            return new HashSet<string>(NativePrinter.ListPrinters(), StringComparer.OrdinalIgnoreCase).Contains(osQueueName);
        }

        /// <summary>
        /// The empty Guid gives null, meaning no local port. Any other Id gives a stable name such
        /// as mps_localport_&lt;guid&gt;.
        /// </summary>
        private static string LocalPortNameFromQueueId(Guid queueId) => queueId != Guid.Empty ? $"mps_localport_{queueId}" : null;

        #region Secure Queue Ipp PDF support

        private static string GetOutputDevice(string osQueueName)
        {
            // Reads OutputDevice from the printer's key under SOFTWARE. A missing key or value
            // gives null.
            var keyPath = $@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\{osQueueName}";
            using (var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath, writable: false))
            {
                var outputDevice = regKey?.GetValue("OutputDevice")?.ToString();
                return outputDevice;
            }
        }

        private static bool IsIppPdfSecureQueue(string osQueueName)
        {
            try
            {
                var outputDevice = GetOutputDevice(osQueueName);
                return string.IsNullOrEmpty(outputDevice) || string.Equals(outputDevice, "local://FendeNorService");
            }
            catch (Exception x)
            {
                Logger.Log($"[Printers.IsIppPdfSecureQueue] Return false due to exception: {x.Message}");
            }

            return false;
        }

        #endregion

        #endregion

        #region Private data

        /// <summary>
        /// Driver and queue installation, configuration save and per-user preference clearing go
        /// through this installer instance.
        /// </summary>
        private readonly IPrnInstaller _prnInstaller = new PrnInstaller();
        /// <summary>
        /// Applies the IPP options used on the older driver path, both for the secure queue and for
        /// direct print queues.
        /// </summary>
        private readonly IppQueueHelper _ippQueueHelper = new();

        /// <summary>
        /// Locking object to block concurrent access
        /// </summary>
        private readonly object _lockObj = new();

        #endregion
    }
}
