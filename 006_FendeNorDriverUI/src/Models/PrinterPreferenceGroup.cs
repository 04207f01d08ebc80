using System.Collections.Generic;
using FendeNorDriverUI.Localization;

namespace FendeNorDriverUI.Models
{
    /// <summary>
    /// A named group of preferences shown together; the name is its localization key.
    /// </summary>
    public class PrinterPreferenceGroup : ILocalizationKey
    {
        public PrinterPreferenceGroup(string name, params PrinterPreference[] printerPreferences)
        {
            Name = name;
            PrinterPreferences = printerPreferences;
        }

        public string Name { get; }

        public IReadOnlyList<PrinterPreference> PrinterPreferences { get; }

        public string LocalizationKey
        {
            get => Name;
            set => throw new System.NotSupportedException();
        }

        public string DisplayName => Name;
    }
}
