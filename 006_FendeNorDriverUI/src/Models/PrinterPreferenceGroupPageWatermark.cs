/*
 * Groups the watermark preferences so that the watermark on/off toggle enables or disables every
 * other member of the group. The constructor subscribes to the PageWatermark preference and then
 * runs the handler once with its current state, so the other members start out matching the toggle
 * without waiting for a change.
 */
using System.ComponentModel;
using System.Linq;
using Serilog;

namespace FendeNorDriverUI.Models
{
    public class PrinterPreferenceGroupPageWatermark : PrinterPreferenceGroup
    {
        public PrinterPreferenceGroupPageWatermark(string name, params PrinterPreference[] printerPreferences)
            : base(name, printerPreferences)
        {
            // Single throws unless exactly one member is named PageWatermark; the as-cast gives
            // null if that member is not a PrinterPreferencePageWatermark, and the group then
            // starts with all members disabled.
            var printerPreference = PrinterPreferences
                .Single(printerPreference => printerPreference.Name == "PageWatermark")
                as PrinterPreferencePageWatermark;
            if (printerPreference != null)
            {
                printerPreference.PropertyChanged += PrinterPreference_PropertyChanged;
            }
            var pageWatermarkIsChecked = printerPreference?.IsChecked ?? false; 
            PrinterPreference_PropertyChanged(printerPreference, new PropertyChangedEventArgs<bool>(nameof(PrinterPreferenceFeature.IsChecked), pageWatermarkIsChecked, pageWatermarkIsChecked));
        }

        private void PrinterPreference_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(PrinterPreferenceFeature.IsChecked))
            {
                return;
            }

            var propertyChangedEventArgs = args as PropertyChangedEventArgs<bool>;
            foreach (var printerPreference in PrinterPreferences)
            {
                // The sender is skipped so the toggle never disables itself.
                if (!ReferenceEquals(printerPreference, sender))
                {
                    printerPreference.IsEnabled = propertyChangedEventArgs.IsNow;
                }
            }
        }
    }
}
