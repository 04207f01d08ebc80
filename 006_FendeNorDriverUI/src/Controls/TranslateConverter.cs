/*
 * Turns bound values that carry a localization key into text from the Strings resources for the
 * binding's culture, and passes every other value through unchanged. A registry flag, read once at
 * type load, decides what is shown when no translation exists: the raw key when the flag is set,
 * otherwise the key's DisplayName. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Microsoft.Win32;
using FendeNorDriverUI.Localization;
using FendeNorDriverUI.Resources;
using Serilog;

namespace FendeNorDriverUI.Controls
{
    public class TranslateConverter : IValueConverter
    {
        private static readonly bool DisplayMissingLocalizations;
        
        static TranslateConverter()
        {
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using var subKey = root.OpenSubKey("SOFTWARE\\ElteLix\\Print\\PrinterExtension");
            // Only an integer value of exactly 1 sets the flag; a missing key, a non-integer value
            // or any other number leaves it off.
            DisplayMissingLocalizations = (subKey?.GetValue("DisplayMissingLocalizations", 0) as int?).GetValueOrDefault() == 1;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ILocalizationKey makes Translate return null, so the original
            // value is returned.
            return Translate(value as ILocalizationKey, culture) ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private string Translate(ILocalizationKey key, CultureInfo culture)
        {
            if (key == null)
            {
                return null;
            }
            var localization = Strings.ResourceManager.GetString(key.LocalizationKey, culture);
            Log.Logger.WithCallContext().Debug("Lookup translation for: {Culture} : {Key} => '{Value}' / '{Display}'", culture.Name, key.LocalizationKey, localization, key.DisplayName);
            // A blank or whitespace-only resource string counts as missing and falls through to
            // the fallback below.
            if (!string.IsNullOrWhiteSpace(localization))
            {
                return localization;
            }

            return DisplayMissingLocalizations ? key.LocalizationKey : key.DisplayName;
        }
    }
}
