/*
 * Picks the template for a preference group: a group named "standard" in any letter case gets
 * Plain, every other group gets Expand, and any non-group item gets Plain.
 */
using System.Windows;
using System.Windows.Controls;
using FendeNorDriverUI.Models;

namespace FendeNorDriverUI.Controls
{
    public class PrinterPreferenceGroupTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Plain { get; set; }
        public DataTemplate Expand { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item is PrinterPreferenceGroup group
                ? group.Name.ToLowerInvariant() == "standard" ? Plain : Expand
                : Plain;
        }
    }
}
