/*
 * Sets a Windows print queue's default print ticket from IPP-style default attributes. Tray, media
 * type and finishing options come from a ticket document that PrintTicketDom builds against the
 * queue's capabilities. Color, media size and duplexing are then set through PrintTicket
 * properties using the lookup tables here. The result is merged with the queue's current default
 * ticket, validated by the print system, stored as the new default and committed.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Xml.Linq;
using ElteLix.SecurePullPrint.Core;

namespace SecurePullPrint.Service.Windows.IppPrintPreference
{
    internal class PrintTicketHelper
    {
        /// <summary>
        /// The empty-string key covers an absent attribute, so a queue with no color default is set
        /// to Color. A value that is not in the table, such as "auto", leaves the property as the
        /// converted ticket already has it.
        /// </summary>
        private static readonly Dictionary<string, OutputColor> KnownOutputColor = new Dictionary<string, OutputColor>(StringComparer.OrdinalIgnoreCase)
        {
            { "", OutputColor.Color },
            { "monochrome", OutputColor.Monochrome },
            { "grayscale", OutputColor.Monochrome },
            { "color", OutputColor.Color },
        };

        /// <summary>
        /// Full, shorter and bare names map to the same size, and "ledger" and "tabloid" both give
        /// NorthAmericaTabloid.
        /// </summary>
        private static readonly Dictionary<string, PageMediaSizeName> KnownMediaSizeNames = new Dictionary<string, PageMediaSizeName>(StringComparer.OrdinalIgnoreCase)
        {
            { "", PageMediaSizeName.NorthAmericaLetter },
            { "iso_a3_297x420mm", PageMediaSizeName.ISOA3 },
            { "iso_a4_210x297mm", PageMediaSizeName.ISOA4 },
            { "iso_a5_148x210mm", PageMediaSizeName.ISOA5 },
            { "na_letter_8.5x11in", PageMediaSizeName.NorthAmericaLetter },
            { "na_legal_8.5x14in", PageMediaSizeName.NorthAmericaLegal },
            { "na_ledger_11x17in", PageMediaSizeName.NorthAmericaTabloid },
            // Shorter versions
            { "iso_a3", PageMediaSizeName.ISOA3 },
            { "iso_a4", PageMediaSizeName.ISOA4 },
            { "iso_a5", PageMediaSizeName.ISOA5 },
            { "na_letter", PageMediaSizeName.NorthAmericaLetter },
            { "na_legal", PageMediaSizeName.NorthAmericaLegal },
            { "ledger", PageMediaSizeName.NorthAmericaTabloid },
            // Even shorter versions
            { "a3", PageMediaSizeName.ISOA3 },
            { "a4", PageMediaSizeName.ISOA4 },
            { "a5", PageMediaSizeName.ISOA5 },
            { "letter", PageMediaSizeName.NorthAmericaLetter },
            { "legal", PageMediaSizeName.NorthAmericaLegal },
            { "tabloid", PageMediaSizeName.NorthAmericaTabloid },
        };

        private static readonly Dictionary<string, Duplexing> KnownDuplexing = new Dictionary<string, Duplexing>(StringComparer.OrdinalIgnoreCase)
        {
            { "", Duplexing.OneSided },
            { "one-sided", Duplexing.OneSided },
            { "two-sided-long-edge", Duplexing.TwoSidedLongEdge },
            { "two-sided-short-edge", Duplexing.TwoSidedShortEdge },
        };

        /// <summary>
        /// With noThrow, any exception is logged and false is returned. Without it, the exception
        /// filter does not match and the exception reaches the caller. Null defaults become an
        /// empty map, which still applies the empty-key fallbacks.
        /// </summary>
        public static bool ApplyDefaults(string osQueueName, IReadOnlyDictionary<string, string> intendedDefaults, bool noThrow)
        {
            try
            {
                return new PrintTicketHelper().ApplyDefaults(osQueueName, intendedDefaults ?? new Dictionary<string, string>());
            }
            catch (Exception e) when (noThrow)
            {
                Logger.LogError(e, "[PrintTicketHelper.ApplyDefaults]");
            }

            return false;
        }

        private bool ApplyDefaults(string osQueueName, IReadOnlyDictionary<string, string> defaults)
        {
            Logger.Log($"[PrintTicketHelper.ApplyDefaults] Applying defaults ({defaults.Count} entries)... OsQueueName:'{osQueueName}'");
            using (var srv = new LocalPrintServer())
            {
                // The queue is opened with AdministratePrinter access; the default ticket set
                // below is stored by Commit.
                using (var queue = new PrintQueue(srv, osQueueName, PrintSystemDesiredAccess.AdministratePrinter))
                {
                    var xml = new PrintCapabilities(XDocument.Load(queue.GetPrintCapabilitiesAsXml()));
                    var dom = PrintTicketDom.CreatePrintTicketDom(xml, defaults);
                    var ticket = dom.ToPrintTicket();

                    // These run after the XML conversion, so they add color, size and duplex
                    // settings to a ticket that already holds the capability-checked options from
                    // PrintTicketDom.
                    ApplyColor(ticket, defaults);
                    ApplyPageMedia(ticket, defaults);
                    ApplyDuplexing(ticket, defaults);
                    // In the merge, the new ticket's settings override the current default. The
                    // conflict status is only logged, so true is returned even when validation had
                    // to change settings.
                    var validated = queue.MergeAndValidatePrintTicket(queue.DefaultPrintTicket, ticket);
                    queue.DefaultPrintTicket = validated.ValidatedPrintTicket;
                    queue.Commit();
                    Logger.Log($"[PrintTicketHelper.ApplyDefaults] Defaults applied with status '{validated.ConflictStatus}'. OsQueueName:'{osQueueName}'");
                    return true;
                }
            }
        }

        private void ApplyColor(PrintTicket ticket, IReadOnlyDictionary<string, string> defaults)
        {
            var key = TryGetDefault(defaults, "print-color-mode-default");
            if (KnownOutputColor.TryGetValue(key, out var outputColor))
            {
                ticket.OutputColor = outputColor;
            }
        }

        private void ApplyPageMedia(PrintTicket ticket, IReadOnlyDictionary<string, string> defaults)
        {
            // "media-default" is checked before "media-size-default", and the first key present
            // wins even if its value is unknown. For example, media-default "custom" with
            // media-size-default "a4" returns "custom", which matches nothing, so PageMediaSize is
            // left unchanged.
            var key = TryGetDefault(defaults, "media-default", "media-size-default");
            if (KnownMediaSizeNames.TryGetValue(key, out var mediaSizeName))
            {
                ticket.PageMediaSize = new PageMediaSize(mediaSizeName);
            }
        }

        private void ApplyDuplexing(PrintTicket ticket, IReadOnlyDictionary<string, string> defaults)
        {
            // For example, "two-sided-long-edge" gives TwoSidedLongEdge, and a missing attribute
            // gives OneSided.
            var key = TryGetDefault(defaults, "sides-default");
            if (KnownDuplexing.TryGetValue(key, out var duplexing))
            {
                ticket.Duplexing = duplexing;
            }
        }

        /// <summary>
        /// Keys are tried in the given order, and the first value present is returned as is, even
        /// if it is empty. If no key is present, the result is the empty string.
        /// </summary>
        internal string TryGetDefault(IReadOnlyDictionary<string, string> defaults, params string[] keys)
        {
            foreach (var key in keys)
            {
                if (defaults.TryGetValue(key, out var val))
                {
                    return val;
                }
            }

            return string.Empty;
        }
    }
}
