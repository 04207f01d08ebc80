/*
 * View models for single print settings. Each one reads its current state from an
 * IPrintTicketHolder once, in its constructor: a yes/no setting backed by two named options, a
 * numeric counter with bounds, or a pick-one list. A setting the holder does not return is
 * disabled and holds empty or null values. Each constructor ends by clearing IsChanged, so it
 * turns true only after a later edit. PrintFeatureGroupBuilder creates these settings under fixed
 * names and captions and arranges them into four groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ScoutPrintSupportApp.Models
{
    public abstract class PrintFeature : NotifyPropertyChanged, IPrintFeature
    {
        /// <summary>
        /// Kept for subclasses; this base constructor accepts null.
        /// </summary>
        readonly protected IPrintTicketHolder PrintTicketHolder;
        /// <summary>
        /// True by default; each subclass sets it from whether the holder returned the feature.
        /// </summary>
        public bool IsEnabled { get; protected set; } = true;

        protected PrintFeature(string name, string displayName, IPrintTicketHolder printTicketHolder = null)
        {
            Name = name;
            DisplayName = displayName;
            PrintTicketHolder = printTicketHolder;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public override string ToString() => DisplayName;
    }

    public class PrintFeatureBoolean : PrintFeature, IPrintFeatureBoolean
    {
        /// <summary>
        /// Null means that no option is selected, or that the selected one matched neither side of
        /// the predicate.
        /// </summary>
        private bool? _value;
        private readonly OptionPredicate _optionPredicate;

        public PrintFeatureBoolean(string name, string displayName, IPrintTicketHolder printTicketHolder, OptionPredicate optionPredicate)
            : base(name, displayName, printTicketHolder)
        {
            _optionPredicate = optionPredicate ?? throw new ArgumentNullException(nameof(optionPredicate));

            var featureAsOptions = printTicketHolder.GetFeatureAsOptions(name, displayNameProvider: null);

            // A missing feature or option list becomes an empty list, so the checks below need no
            // null test.
            var options = new List<IPrintOption>(featureAsOptions?.AvailableOptions ?? Enumerable.Empty<IPrintOption>());

            var selectedOption = featureAsOptions?.SelectedOption;

            // Example with ColorOptionPredicate: a selected "psk:Grayscale" gives false, and
            // "psk:AutoSelect" gives true only when some available option name ends in "Color".
            Value = selectedOption != null
                ? optionPredicate.IsTrue(selectedOption.Name, options.Select(x => x.Name))
                : null;

            // The switch is usable only when both the true and the false options are offered. A
            // printer listing Grayscale but not Color leaves it disabled even though Value may be
            // set.
            IsEnabled = featureAsOptions is not null && CheckForTrueFalseOption(options, optionPredicate);

            // Setting Value above went through SetField and marked the feature changed, so this
            // resets the flag after loading.
            IsChanged = false;
        }

        /// <summary>
        /// Compares by name with namespace prefixes removed on both sides. For options psk:Color
        /// and psk:Grayscale against ColorOptionPredicate, the set is {Color, Grayscale} and the
        /// result is true.
        /// </summary>
        internal static bool CheckForTrueFalseOption(IEnumerable<IPrintOption> availableOptions, OptionPredicate optionPredicate)
        {
            var availableSet = availableOptions
                .Select(x => Namespaces.Resolve(x.Name).Item1)
                .ToHashSet();

            string trueOption = Namespaces.Resolve(optionPredicate.TrueOptionName).Item1;
            string falseOption = Namespaces.Resolve(optionPredicate.FalseOptionName).Item1;

            return availableSet.Contains(trueOption) && availableSet.Contains(falseOption);
        }

        /// <summary>
        /// Null is allowed and makes GetUnderlyingOptionName return null.
        /// </summary>
        public bool? Value
        {
            get => _value;
            set => SetField(ref _value, value);
        }

        /// <summary>
        /// Gets the underlying option name.
        /// </summary>
        public string GetUnderlyingOptionName() => _value switch
        {
            null => null,
            true => _optionPredicate.TrueOptionName,
            false => _optionPredicate.FalseOptionName,
        };
    }

    public class PrintFeatureCounter : PrintFeature, IPrintFeatureCounter
    {
        private int? _value;

        public PrintFeatureCounter(string name, string displayName, IPrintTicketHolder printTicketHolder)
            : base(name, displayName, printTicketHolder)
        {
            // Min, Max and Value all stay null when the holder returns no counter, and the feature
            // is then disabled.
            var asCounter = printTicketHolder.GetFeatureAsCounter(name);

            Max = asCounter?.Max;
            Min = asCounter?.Min;
            Value = asCounter?.Selected;
            IsEnabled = asCounter != null;
            IsChanged = false;
        }

        public int? Min { get; }

        public int? Max { get; }

        public int? Value
        {
            get => _value;
            set => SetField(ref _value, value);
        }
    }

    public class PrintFeatureOptions : PrintFeature, IPrintFeatureOptions
    {
        IPrintOption _selectedOption;

        public PrintFeatureOptions(string name, string displayName, IPrintTicketHolder ticketHolder)
            : base(name, displayName, ticketHolder)
        {
            var asOptions = ticketHolder.GetFeatureAsOptions(name, displayNameProvider: null);

            IEnumerable<IPrintOption> availableOptions = asOptions?.AvailableOptions;

            // The list is copied, so later changes to the holder's collection do not reach
            // PrintOptions.
            PrintOptions = new List<IPrintOption>(availableOptions ?? Enumerable.Empty<IPrintOption>());

            SelectedOption = asOptions?.SelectedOption;

            IsEnabled = asOptions != null;

            IsChanged = false;
        }

        public IReadOnlyCollection<IPrintOption> PrintOptions { get; }

        public IPrintOption SelectedOption
        {
            get => _selectedOption;
            set => SetField(ref _selectedOption, value);
        }
    }

    public class PrintFeatureGroup : IPrintFeatureGroup
    {
        public PrintFeatureGroup(string groupName, IEnumerable<IPrintFeature> features)
        {
            GroupName = groupName;
            // Features are copied into a new collection, which raises collection events for bound
            // views when it changes.
            PrintFeatures = new ObservableCollection<IPrintFeature>(features);
        }

        public string GroupName { get; }

        public ObservableCollection<IPrintFeature> PrintFeatures { get; }

        public override string ToString() => GroupName;
    }

    class PrintFeatureGroupBuilder : IPrintFeatureGroupBuilder
    {
        #region Singleton
        /// <summary>
        /// Shared instance; Build keeps no state, so one instance serves every call.
        /// </summary>
        public static PrintFeatureGroupBuilder Instance { get; } = new PrintFeatureGroupBuilder();
        #endregion Singleton

        /// <summary>
        /// Clearing first makes repeated calls replace the groups rather than append to them. The
        /// four groups always come in this order: Standard, Media &amp; Quality, Paper Handling,
        /// Finishing. printTicketHolder must not be null, since the feature constructors call it
        /// directly.
        /// </summary>
        public void Build(ObservableCollection<IPrintFeatureGroup> groups, IPrintTicketHolder printTicketHolder)
        {
            groups.Clear();
            groups.Add(BuildStandardGroup(printTicketHolder));
            groups.Add(BuildMediaAndQualityGroup(printTicketHolder));
            groups.Add(BuildPaperHandlingGroup(printTicketHolder));
            groups.Add(BuildFinishingGroup(printTicketHolder));
        }

        internal static IPrintFeatureGroup BuildStandardGroup(IPrintTicketHolder printTicketHolder)
        {
            // Names keep the psk: prefix and are passed to the holder as given; captions are fixed
            // text here, not looked up in DisplayNameProvider.
            var copiesFeature = new PrintFeatureCounter("psk:JobCopiesAllDocuments", "Copies", printTicketHolder);
            var colorFeature = new PrintFeatureBoolean("psk:PageOutputColor", "Print in color", printTicketHolder, OptionPredicate.ColorOptionPredicate);
            var duplexFeature = new PrintFeatureOptions("psk:JobDuplexAllDocumentsContiguously", "Double-Sided", printTicketHolder);
            var paperSizeFeature = new PrintFeatureOptions("psk:PageMediaSize", "Paper size", printTicketHolder);
            var orientationFeature = new PrintFeatureOptions("psk:PageOrientation", "Orientation", printTicketHolder);

            return new PrintFeatureGroup("Standard",
            [
                copiesFeature,
                colorFeature,
                duplexFeature,
                paperSizeFeature,
                orientationFeature
            ]);
        }

        private static IPrintFeatureGroup BuildMediaAndQualityGroup(IPrintTicketHolder printTicketHolder)
        {
            var paperSourceFeature = new PrintFeatureOptions("psk:JobInputBin", "Input Tray", printTicketHolder);
            var paperTypeFeature = new PrintFeatureOptions("psk:PageMediaType", "Paper Type", printTicketHolder);
            var qualityFeature = new PrintFeatureOptions("psk:PageOutputQuality", "Quality", printTicketHolder);
            return new PrintFeatureGroup("Media & Quality",
            [
                paperSourceFeature,
                paperTypeFeature,
                qualityFeature
            ]);
        }

        private static IPrintFeatureGroup BuildPaperHandlingGroup(IPrintTicketHolder printTicketHolder)
        {
            var outputBinFeature = new PrintFeatureOptions("psk:JobOutputBin", "Output Tray", printTicketHolder);
            // Collate uses a predicate with no fallback, so a selected option other than Collated
            // or Uncollated leaves Value null.
            var collateFeature = new PrintFeatureBoolean("psk:DocumentCollate", "Collate", printTicketHolder, OptionPredicate.CollateOptionPredicate);
            return new PrintFeatureGroup("Paper Handling",
            [
                outputBinFeature, // Microsoft.PrintSchema:JobOutputBin
				collateFeature, // Microsoft.PrintSchema:DocumentCollate
			]);
        }

        private static IPrintFeatureGroup BuildFinishingGroup(IPrintTicketHolder printTicketHolder)
        {
            var staplesFeature = new PrintFeatureOptions("psk:JobStapleAllDocuments", "Staple", printTicketHolder);
            var bindFeature = new PrintFeatureOptions("psk:JobBindAllDocuments", "Bind", printTicketHolder);
            var punchFeature = new PrintFeatureOptions("psk:JobHolePunch", "Punch", printTicketHolder);
            return new PrintFeatureGroup("Finishing",
            [
                 staplesFeature, // Microsoft.PrintSchema:JobStapleAllDocuments
                bindFeature, // Microsoft.PrintSchema:JobBindAllDocuments
				punchFeature // Microsoft.PrintSchema:JobHolePunch
			]);
        }
    }
}
