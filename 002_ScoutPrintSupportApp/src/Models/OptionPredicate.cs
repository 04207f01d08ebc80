/*
 * Maps a selected option name to true, false or unknown. It compares the name, without its
 * namespace prefix, against one true and one false option name, and can call an optional fallback
 * function for other names. Two shared instances cover color and collation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScoutPrintSupportApp.Models
{
    /// <summary>
    /// Represents the select->option predicate mapping, typically used for YES/NO or ON/OFF flags.
    /// </summary>
    public class OptionPredicate
    {
        #region Static ctor
        /// <summary>
        /// Fallback for color: Monochrome reads as false, AutoSelect reads as true only if some
        /// offered option name ends in Color, and anything else reads as false.
        /// </summary>
        public static readonly OptionPredicate ColorOptionPredicate = new(
            trueOptionName: "psk:Color",
            falseOptionName: "psk:Grayscale",
            predicate: (selectedValue, availableOptions) =>
                Namespaces.Resolve(selectedValue).Item1 switch
                {
                    "Monochrome" => false,
                    "AutoSelect" when availableOptions.Any(x => x.EndsWith("Color", StringComparison.Ordinal)) => true,
                    _ => false,
                });

        public static readonly OptionPredicate CollateOptionPredicate = new(
            trueOptionName: "psk:Collated",
            falseOptionName: "psk:Uncollated");
        #endregion Static ctor

        public OptionPredicate(string trueOptionName, string falseOptionName, Func<string, IEnumerable<string>, bool> predicate = null)
        {
            // Names are stored already stripped, so "psk:Color" is kept as "Color" and compares
            // against stripped selections.
            TrueOptionName = Namespaces.Resolve(trueOptionName).Item1;
            FalseOptionName = Namespaces.Resolve(falseOptionName).Item1;
            OptionalPredicate = predicate;
        }

        public string TrueOptionName { get; }

        public string FalseOptionName { get; }

        public Func<string, IEnumerable<string>, bool> OptionalPredicate { get; }

        /// <summary>
        /// Checks if the supplied selected option maps to the true option. This method returns null if
        /// selectedOption is null.
        /// </summary>
        public bool? IsTrue(string selectedOption, IEnumerable<string> availableOptions)
        {
            if (selectedOption == null)
            {
                return null;
            }

            // strip the namespace if any
            var optionName = Namespaces.Resolve(selectedOption).Item1;

            if (optionName == TrueOptionName)
            {
                return true;
            }

            // The fallback receives the original name with its prefix; when there is no fallback,
            // an unmatched name gives null.
            return optionName == FalseOptionName ? false : OptionalPredicate?.Invoke(selectedOption, availableOptions);
        }
    }
}
