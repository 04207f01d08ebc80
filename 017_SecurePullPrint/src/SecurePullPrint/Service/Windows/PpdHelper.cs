/*
 * Builds a PPD for a Windows print queue, installs it, and brings the queue's default print ticket
 * in line with what that PPD supports. GetPpdFile asks the builder for a PPD, but only for
 * raw-queue printers. ApplyPpdFile saves the PPD to the merged V4 config file path found in the
 * queue's registry entry, then pushes a corrected default ticket. FixingDefaultTicket checks page
 * size, duplex, collation and copy count against the PPD, using the two static maps to turn PPD
 * keywords into print-schema enums. Both entry points log and swallow exceptions only when
 * dontThrow is set; otherwise failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;
using Evritro.Mps.PpdParser;
using Evritro.Mps.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Service;

namespace SecurePullPrint.Service.Windows
{
    internal static class PpdHelper
    {
        /// <summary>
        /// Returns null for null arguments or a non-raw queue. With dontThrow true, a builder
        /// failure is logged and also becomes null, so callers cannot tell these cases apart.
        /// </summary>
        internal static PpdFile GetPpdFile(DirectPrinter printer, IPpdBuilder builder, bool dontThrow)
        {
            if (printer is null || builder is null)
            {
                return null;
            }

            if (printer.QueueType != DirectPrinterQueueType.RawQueue)
            {
                return null; 
            }

            try
            {
                return builder.GetPpdFor(printer, null);
            }
            catch (Exception ex) when (dontThrow)
            {
                Logger.LogError(ex, $"[{nameof(PpdHelper)}.{nameof(GetPpdFile)}]");
            }

            return null;
        }

        internal static void ApplyPpdFile(string osQueueName, PpdFile ppdFile, bool dontThrow)
        {
            if (string.IsNullOrEmpty(osQueueName))
            {
                return;
            }

            if (ppdFile is null)
            {
                return;
            }

            try
            {
                // The exception filter means that with dontThrow false nothing is caught, and the
                // exception keeps its original stack.
                ApplyPpdFileInternal(osQueueName, ppdFile);
            }
            catch (Exception ex) when (dontThrow)
            {
                Logger.LogError(ex, $"[{nameof(PpdHelper)}.{nameof(ApplyPpdFile)}]");
            }
        }

        /// <summary>
        /// The path comes from the registry, so a queue without a V4 driver directory, or with a
        /// non-.ppd config file, throws before anything is written.
        /// </summary>
        private static void ApplyPpdFileInternal(string osQueueName, PpdFile ppdFile)
        {
            // write to output ppd file
            var ppdFilePath = GetWindowsPpdFilePath(osQueueName);
            ppdFile.Save(ppdFilePath, null);

            // update DefaultTicket
            using (var localPrintServer = new LocalPrintServer())
            using (var queue = new PrintQueue(localPrintServer, osQueueName, PrintSystemDesiredAccess.AdministratePrinter))
            {
                // originalTicket is the merge base. FixingDefaultTicket may change its page size
                // in place, so that change arrives through the base while the other fixes arrive
                // in the delta ticket.
                var originalTicket = queue.DefaultPrintTicket;
                var updatedTicket = FixingDefaultTicket(originalTicket, ppdFile);
                var result = queue.MergeAndValidatePrintTicket(originalTicket, updatedTicket);

                queue.DefaultPrintTicket = result.ValidatedPrintTicket;
                // Commit writes the new default to the spooler; without it the assignment stays on
                // this PrintQueue object only.
                queue.Commit();

                Logger.Log($"[{nameof(PpdHelper)}.{nameof(ApplyPpdFileInternal)}] {result.ConflictStatus} '{osQueueName}' updated.");
            }
        }

        internal static string GetWindowsPpdFilePath(string queueName)
        {
            // Microsoft.Win32.Registry is fully qualified because the Registry class in this
            // namespace would otherwise be chosen. This opens the default registry view, not the
            // 32-bit view used by that class.
            var protectedPrintQKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers\" + queueName;

            using var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(protectedPrintQKey);
            using var driverData = regKey?.OpenSubKey("PrinterDriverData");

            var windowsdir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var driverDirectory = regKey?.GetValue("PrintQueueV4DriverDirectory", null) as string;
            var ppdFileName = driverData?.GetValue("V4_Merged_ConfigFile_Name", null) as string;

            // This check runs first, so a missing config file name (GetExtension returns null)
            // also throws this message. "Queue not found" is reached only when the driver
            // directory is absent. The extension match ignores case.
            if (!StringComparer.OrdinalIgnoreCase.Equals(Path.GetExtension(ppdFileName), ".ppd"))
            {
                throw new InvalidOperationException($"Target config file '{ppdFileName}' is not in ppd.");
            }

            string output;
            if (driverDirectory is not null && ppdFileName is not null)
            {
                // For example, driver directory "d1" and file "q.ppd" give
                // <Windows>\System32\spool\V4Dirs\d1\q.ppd.
                output = Path.Combine(windowsdir, "System32", "spool", "V4Dirs", driverDirectory, ppdFileName);
            }
            else
            {
                throw new InvalidOperationException("Queue not found");
            }

            return output;
        }

        /// <summary>
        /// The returned delta ticket holds only the settings to override. Page size is the
        /// exception: it is written straight into defaultTicket.
        /// </summary>
        internal static PrintTicket FixingDefaultTicket(PrintTicket defaultTicket, PpdFile ppdFile)
        {
            var updatedTicket = new PrintTicket();

            // fix page size
            var pageMediaSizeName = defaultTicket.PageMediaSize?.PageMediaSizeName;
            if (pageMediaSizeName.HasValue)
            {
                // PPD paper names that are not in PageSizeMap become Unknown, so the list can hold
                // Unknown entries.
                var supportedPageSizeNames = ppdFile.GetPaperDimensions().Select(PaperDimensionToMediaSizeName).ToList();

                if (!supportedPageSizeNames.Contains(pageMediaSizeName.Value))
                {
                    // Falls back to the first size the PPD lists: a Letter default on a PPD
                    // offering only A4 and A5 becomes ISOA4. With an empty list, FirstOrDefault
                    // gives the enum's default value.
                    defaultTicket.PageMediaSize = new PageMediaSize(supportedPageSizeNames.FirstOrDefault());
                }
            }

            // fix duplex option
            if (defaultTicket.Duplexing != null)
            {
                // A null option list counts as empty, and unrecognised keywords map to Unknown.
                var supportedDuplexes = (ppdFile.GetDuplexOptions() ?? Enumerable.Empty<string>())
                    .Select(x => DuplexMap.TryGetValue(x, out var result) ? result : Duplexing.Unknown)
                    .ToList();

                if (!supportedDuplexes.Contains(defaultTicket.Duplexing.Value))
                {
                    updatedTicket.Duplexing = supportedDuplexes.FirstOrDefault();
                }
            }

            // fix collation
            if (defaultTicket.Collation != null)
            {
                // Collation is always overridden when the default ticket has one. The match is
                // case-sensitive, so "true" gives Unknown.
                var collatedType = ppdFile.GetDefault("*Collate");
                updatedTicket.Collation = collatedType switch
                {
                    "True" => Collation.Collated,
                    "False" => Collation.Uncollated,
                    _ => Collation.Unknown,
                };
            }

            // fix copies
            if (defaultTicket.CopyCount > 1)
            {
                // A null CopyCount compares false and is left alone.
                updatedTicket.CopyCount = 1;
            }
            return updatedTicket;
        }

        static PageMediaSizeName PaperDimensionToMediaSizeName(string paperDimension)
        {
            if (!PageSizeMap.TryGetValue(paperDimension, out var value))
            {
                value = PageMediaSizeName.Unknown;
            }

            return value;
        }

        /// <summary>
        /// Keys are PPD paper keywords compared case-insensitively, so "a4" also gives ISOA4.
        /// </summary>
        static readonly IReadOnlyDictionary<string, PageMediaSizeName> PageSizeMap =
            new Dictionary<string, PageMediaSizeName>(StringComparer.OrdinalIgnoreCase)
            {
                { "Letter" , PageMediaSizeName.NorthAmericaLetter },
                { "Legal" , PageMediaSizeName.NorthAmericaLegal },
                { "Tabloid" , PageMediaSizeName.NorthAmericaTabloid },
                { "A3" , PageMediaSizeName.ISOA3 },
                { "A4" , PageMediaSizeName.ISOA4 },
                { "A5" , PageMediaSizeName.ISOA5 }
            };
        /// <summary>
        /// DuplexNoTumble binds on the long edge and DuplexTumble on the short edge; keys ignore
        /// case.
        /// </summary>
        static readonly IReadOnlyDictionary<string, Duplexing> DuplexMap =
            new Dictionary<string, Duplexing>(StringComparer.OrdinalIgnoreCase)
            {
                { "None", Duplexing.OneSided },
                { "DuplexNoTumble", Duplexing.TwoSidedLongEdge },
                { "DuplexTumble", Duplexing.TwoSidedShortEdge }
            };
    }
}
