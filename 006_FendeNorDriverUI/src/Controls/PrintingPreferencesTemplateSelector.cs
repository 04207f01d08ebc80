/*
 * Chooses between two whole-screen templates using one process-wide View setting. The setting is
 * read once from the 32-bit local-machine registry view when the type is first used, and can be
 * overwritten later through the static setter.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace FendeNorDriverUI.Controls
{
    public class PrintingPreferencesTemplateSelector : DataTemplateSelector
    {
        static PrintingPreferencesTemplateSelector()
        {
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using var subKey = root.OpenSubKey("SOFTWARE\\ElteLix\\Print\\PrinterExtension");
            // Falls back to "primary" when the key is missing, the value is missing, or the value
            // is not a string.
            View = subKey?.GetValue("View", "primary") as string ?? "primary";
        }

        public static string View { get; set; }

        public DataTemplate Primary { get; set; }
        public DataTemplate Alternative { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any View other than "alternative", ignoring case, selects Primary.
            return View.ToLowerInvariant() == "alternative" ? Alternative : Primary;
        }
    }
}
