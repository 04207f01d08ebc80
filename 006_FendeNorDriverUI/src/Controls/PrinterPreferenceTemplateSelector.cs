/*
 * Chooses the template for one printer preference by its runtime type, so counters and toggles get
 * their own editors and everything else, including items that are not preferences, gets Default.
 */
using System.Windows;
using System.Windows.Controls;
using FendeNorDriverUI.Models;

namespace FendeNorDriverUI.Controls
{
    public class PrinterPreferenceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Default { get; set; }
        public DataTemplate Counter { get; set; }
        public DataTemplate Toggle { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The counter test runs before the toggle test, so a preference that matches both gets
            // Counter.
            return item is PrinterPreference preference
                ? 
                    preference is PrinterPreferenceCounter
                        ? Counter
                        : preference is TogglePrinterPreferenceFeature
                            ? Toggle
                            : Default
                : Default;
        }
    }
}
