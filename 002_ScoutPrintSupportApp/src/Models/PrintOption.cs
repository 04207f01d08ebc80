/*
 * Holds an option name and its shown text; given no display name, the part after the last colon is
 * used, so psk:ISOA4 shows as ISOA4.
 */
using System;
using System.Linq;

namespace ScoutPrintSupportApp.Models
{
    public class PrintOption : IPrintOption
    {
        public PrintOption(string name, string displayName = null)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            DisplayName = displayName ?? name.Split(':').Last();
        }

        public string Name { get; }

        public string DisplayName { get; }

        public override string ToString() => DisplayName;
    }
}
