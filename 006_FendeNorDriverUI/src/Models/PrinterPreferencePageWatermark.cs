/*
 * Watermark on/off toggle built on the generic toggle feature. Its "on" option is the capability
 * option named Text, matched ignoring case, and TrueOption stays null when no such option exists.
 */
using System.Linq;
using Serilog;

namespace FendeNorDriverUI.Models
{
    public class PrinterPreferencePageWatermark : TogglePrinterPreferenceFeature
    {
        public PrinterPreferencePageWatermark(string name, PrinterExtensionLibrary.IPrintSchemaTicket printSchemaTicket,
            PrinterExtensionLibrary.IPrintSchemaFeature ticketFeature,
            PrinterExtensionLibrary.IPrintSchemaCapabilities capabilities,
            PrinterExtensionLibrary.IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
            TrueOption = Options.FirstOrDefault(o => string.Equals(o.Name, "Text", System.StringComparison.OrdinalIgnoreCase));
        }

        protected override PrinterExtensionLibrary.IPrintSchemaOption TrueOption { get; }
    }
}
