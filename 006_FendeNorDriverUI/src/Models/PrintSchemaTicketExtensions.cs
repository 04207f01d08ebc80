/*
 * Builds the preference view-models that the UI edits from a print ticket and its capabilities.
 * CreatePrinterPreferences takes a list of names, or PrinterPreferences.All when none are given.
 * It maps each name to a dedicated PrinterPreference class or to a generic feature, drops names
 * that produced null, and returns a dictionary keyed by name. Generic and feature-based
 * preferences go through CreatePrinterPreferenceFeature, which returns null unless the feature
 * exists in both the ticket and the capabilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeNorDriverUI.PrinterExtensionLibrary;
using Serilog;

namespace FendeNorDriverUI.Models
{
    public static class PrintSchemaTicketExtensions
    {
        /// <summary>
        /// Namespace used only as the third and last lookup for a feature name.
        /// </summary>
        private const string ScoutVendorPrintSchema = "http://schemas.evritro.com/ipp/2019/07/printing";
        
        internal static PrinterPreference CreatePrinterPreferenceFeature<TPrintSchemaFeature>(this IPrintSchemaTicket ticket, string name, IPrintSchemaCapabilities capabilities = null) where TPrintSchemaFeature : PrinterPreference
        {
            // The capabilities are fetched from the ticket only when the caller passes none, so
            // one fetch can serve every name in a batch.
            capabilities = capabilities ?? ticket?.GetCapabilities();

            // Lookups run in order: key name, then the default namespace, then the vendor
            // namespace; the first non-null result wins.
            var feature = 
                ticket?.GetFeatureByKeyName(name) ?? 
                ticket?.GetFeature(name) ?? 
                ticket?.GetFeature(name, ScoutVendorPrintSchema);
            if (feature == null)
            {
                return null;
            }

            var capsFeature =
                capabilities?.GetFeatureByKeyName(name) ??
                capabilities?.GetFeature(name) ??
                capabilities?.GetFeature(name, ScoutVendorPrintSchema);
            if (capsFeature == null)
            {
                return null;
            }

            // Created by reflection, so TPrintSchemaFeature needs a public constructor taking
            // name, ticket, ticket feature, capabilities and capabilities feature in exactly that
            // order, or CreateInstance throws.
            return (PrinterPreference) Activator.CreateInstance(typeof(TPrintSchemaFeature), name, ticket, feature, capabilities, capsFeature);
        }

        public static IDictionary<string, PrinterPreference> CreatePrinterPreferences(this IPrintSchemaTicket ticket, params string[] preferences)
        {
            // Fetched once and shared by every builder below; it is null when the ticket is null.
            var capabilities = ticket?.GetCapabilities();

            if (preferences == null || !preferences.Any())
            {
                preferences = PrinterPreferences.All;
            }

            // Null results are dropped before ToDictionary, and a name that appears twice in
            // preferences makes ToDictionary throw ArgumentException.
            return preferences.Select(p =>
                    {
                        Log.Logger.WithCallContext().Debug("Build printer preference {preference}", p);
                        // Names built with new skip the both-sides existence check and are never
                        // null, while any unknown name becomes a GenericPrinterPreferenceFeature.
                        var output = new
                        {
                            key = p,
                            value = p switch
                            {
                                "PageOutputColor" => ticket.CreatePrinterPreferenceFeature<PrinterPreferenceFeaturePageOutputColor>(p, capabilities),
                                "DocumentCollate" => ticket.CreatePrinterPreferenceFeature<PrinterPreferenceFeatureDocumentCollate>(p, capabilities),
                                "DocumentBooklet" => ticket.CreatePrinterPreferenceFeature<PrinterPreferenceFeatureDocumentBooklet>(p, capabilities),
                                "JobCopiesAllDocuments" => new PrinterPreferenceJobCopiesAllDocuments(ticket, capabilities),
                                "JobInputBin" => ticket.CreatePrinterPreferenceFeature<PrinterPreferenceFeatureJobInputBin>(p, capabilities),
                                "DocumentCopiesAllPages" => new PrinterPreferenceDocumentCopiesAllPages(ticket),
                                "PageWatermark" => ticket.CreatePrinterPreferenceFeature<PrinterPreferencePageWatermark>(p, capabilities),
                                "PageWatermarkTextText" => new PrinterPreferencePageWatermarkTextText(ticket, capabilities),
                                "PageWatermarkTextColor" => new PrinterPreferencePageWatermarkTextColor(ticket, capabilities),
                                "PageWatermarkTextFontSize" => new PrinterPreferencePageWatermarkFontSize(ticket, capabilities),
                                "PageWatermarkTextAngle" => new PrinterPreferencePageWatermarkTextAngle(ticket, capabilities),
                                _ => ticket.CreatePrinterPreferenceFeature<GenericPrinterPreferenceFeature>(p, capabilities)
                            }
                        };
                        Log.Logger.WithCallContext().Debug("Built {Type} {Preference}", output.GetType().Name, output);
                        return output;
                    })
                    .Where(p => p.value != null)
                    .ToDictionary(p => p.key, p => p.value);
        }
    }
    
}
