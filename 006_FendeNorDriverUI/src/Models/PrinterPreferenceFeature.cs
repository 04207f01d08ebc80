using System;
using System.Collections.Generic;
using System.Linq;
using FendeNorDriverUI.PrinterExtensionLibrary;

namespace FendeNorDriverUI.Models
{
    /// <summary>
    /// A preference chosen from the options of a print-schema feature; the options come from the capabilities and
    /// the choice is written to the ticket.
    /// </summary>
    public abstract class PrinterPreferenceFeature : PrinterPreference
    {
        private readonly IPrintSchemaFeature _ticketFeature;
        private readonly IPrintSchemaFeature _capabilitiesFeature;

        protected PrinterPreferenceFeature(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name)
        {
            _ticketFeature = ticketFeature ?? throw new ArgumentNullException(nameof(ticketFeature));
            _capabilitiesFeature = capabilitiesFeature ?? throw new ArgumentNullException(nameof(capabilitiesFeature));
            // Each option carries a key such as "JobInputBin.Tray1" for its caption.
            Options = (capabilities?.GetOptions(capabilitiesFeature) ?? Array.Empty<IPrintSchemaOption>())
                .Select(o => (IPrintSchemaOption)new WrappedPrintSchemaOption(o, $"{Name}.{o.Name}"))
                .ToList();
        }

        public override string DisplayName => _capabilitiesFeature.DisplayName ?? _ticketFeature.DisplayName ?? Name;

        public List<IPrintSchemaOption> Options { get; }

        /// <summary>
        /// The offered option that the ticket selects, found by name and namespace.
        /// </summary>
        public IPrintSchemaOption SelectedOption
        {
            get
            {
                var selected = _ticketFeature.SelectedOption;
                return selected == null ? null : Options.FirstOrDefault(o => o.Name == selected.Name && o.XmlNamespace == selected.XmlNamespace);
            }
            set
            {
                var was = SelectedOption;
                var wasChecked = IsChecked;
                if (value == null || ReferenceEquals(was, value))
                {
                    return;
                }
                _ticketFeature.SelectedOption = value is WrappedPrintSchemaOption wrapped ? wrapped.Option : value;
                OnPropertyChanged(nameof(SelectedOption), was, value);
                if (wasChecked != IsChecked)
                {
                    OnPropertyChanged(nameof(IsChecked), wasChecked, IsChecked);
                }
            }
        }

        /// <summary>
        /// The option that means "on" for a feature shown as a toggle; none for other features.
        /// </summary>
        protected virtual IPrintSchemaOption TrueOption => null;

        /// <summary>
        /// Checked while the ticket selects the "on" option; unchecking selects the first other option.
        /// </summary>
        public bool IsChecked
        {
            get => TrueOption != null && ReferenceEquals(SelectedOption, TrueOption);
            set => SelectedOption = value ? TrueOption : Options.FirstOrDefault(o => !ReferenceEquals(o, TrueOption));
        }
    }

    /// <summary>
    /// A feature shown as a list of its options.
    /// </summary>
    public class GenericPrinterPreferenceFeature : PrinterPreferenceFeature
    {
        public GenericPrinterPreferenceFeature(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
        }
    }

    /// <summary>
    /// The input tray, a list of the trays the printer offers.
    /// </summary>
    public class PrinterPreferenceFeatureJobInputBin : GenericPrinterPreferenceFeature
    {
        public PrinterPreferenceFeatureJobInputBin(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
        }
    }

    /// <summary>
    /// A feature shown as an on/off switch over its "on" option.
    /// </summary>
    public abstract class TogglePrinterPreferenceFeature : PrinterPreferenceFeature
    {
        protected TogglePrinterPreferenceFeature(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
        }

        protected abstract override IPrintSchemaOption TrueOption { get; }

        protected IPrintSchemaOption OptionNamed(params string[] names) =>
            Options.FirstOrDefault(o => names.Any(n => string.Equals(o.Name, n, StringComparison.OrdinalIgnoreCase)));
    }

    public class PrinterPreferenceFeaturePageOutputColor : TogglePrinterPreferenceFeature
    {
        public PrinterPreferenceFeaturePageOutputColor(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
            TrueOption = OptionNamed("Color");
        }

        protected override IPrintSchemaOption TrueOption { get; }
    }

    public class PrinterPreferenceFeatureDocumentCollate : TogglePrinterPreferenceFeature
    {
        public PrinterPreferenceFeatureDocumentCollate(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
            TrueOption = OptionNamed("Collated");
        }

        protected override IPrintSchemaOption TrueOption { get; }
    }

    public class PrinterPreferenceFeatureDocumentBooklet : TogglePrinterPreferenceFeature
    {
        public PrinterPreferenceFeatureDocumentBooklet(string name, IPrintSchemaTicket printSchemaTicket, IPrintSchemaFeature ticketFeature,
            IPrintSchemaCapabilities capabilities, IPrintSchemaFeature capabilitiesFeature)
            : base(name, printSchemaTicket, ticketFeature, capabilities, capabilitiesFeature)
        {
            TrueOption = OptionNamed("Booklet", "True");
        }

        protected override IPrintSchemaOption TrueOption { get; }
    }

    /// <summary>
    /// An option with the localization key of its caption.
    /// </summary>
    public class WrappedPrintSchemaOption : IPrintSchemaOption, Localization.ILocalizationKey
    {
        public WrappedPrintSchemaOption(IPrintSchemaOption option, string key)
        {
            Option = option ?? throw new ArgumentNullException(nameof(option));
            LocalizationKey = key;
        }

        public IPrintSchemaOption Option { get; }

        public string LocalizationKey { get; set; }

        public string Name => Option.Name;
        public string XmlNamespace => Option.XmlNamespace;
        public string DisplayName => Option.DisplayName;
        public bool Selected => Option.Selected;
        public PrintSchemaConstrainedSetting Constrained => Option.Constrained;
        public object GetXmlNode() => Option.GetXmlNode();

        public override string ToString() => DisplayName;
    }
}
