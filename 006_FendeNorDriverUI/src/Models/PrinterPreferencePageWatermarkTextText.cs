/*
 * Watermark text picker. It offers a fixed list of seven watermark words and stores the chosen
 * word's display text in the ticket's string parameter. The constructor builds the options, then
 * preselects the one whose display text matches the ticket's current value, ignoring case, and
 * leaves SelectedOption null when none matches. Setting SelectedOption writes the new option's
 * DisplayName back to the ticket and raises a change event carrying the old and new options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeNorDriverUI.PrinterExtensionLibrary;
using Serilog;

namespace FendeNorDriverUI.Models
{
    public class PrinterPreferencePageWatermarkTextText : PrinterPreference
    {
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterInitializer _printSchemaParameterInitializer;
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterDefinition _printSchemaParameterDefinition;
        private PrinterExtensionLibrary.IPrintSchemaOption _selectedOption;

        public PrinterPreferencePageWatermarkTextText(IPrintSchemaTicket printSchemaTicket,
            IPrintSchemaCapabilities capabilities)
            : base($"PageWatermarkTextText")
        {
            // Only the ticket is checked for null; the capabilities and the initializer are used
            // directly below, so both must exist.
            PrintSchemaTicket = printSchemaTicket ?? throw new ArgumentNullException(nameof(printSchemaTicket));
            _printSchemaParameterInitializer = PrintSchemaTicket.GetParameterInitializer(Name);
            _printSchemaParameterDefinition = capabilities.GetParameterDefinition(Name);
            Options = TryGetOptions();
            // Matches against DisplayName, not Name, so a ticket value of "draft" or "DRAFT" both
            // select the Draft option.
            _selectedOption = Options.FirstOrDefault(o => string.Equals(o.DisplayName, _printSchemaParameterInitializer.StringValue, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public override string DisplayName => _printSchemaParameterDefinition.DisplayName;
        public IPrintSchemaTicket PrintSchemaTicket { get; }

        public List<PrinterExtensionLibrary.IPrintSchemaOption> Options { get; }

        public PrinterExtensionLibrary.IPrintSchemaOption SelectedOption
        {
            get => _selectedOption;
            set
            {
                // The options are compared by reference, so assigning the instance that is already
                // selected does nothing.
                if (_selectedOption == value)
                {
                    return;
                }
                var previousOption = _selectedOption;
                _selectedOption = value;
                _printSchemaParameterInitializer.StringValue = value.DisplayName;
                OnPropertyChanged(nameof(SelectedOption), previousOption, _selectedOption);
            }
        }

        protected List<PrinterExtensionLibrary.IPrintSchemaOption> TryGetOptions()
        {
            try
            {
                // Each option is wrapped with a key built from this preference's Name and the
                // option's Name, for example "PageWatermarkTextText.Draft".
                return new[]
                {
                    new PageWatermarkTextOption("Username", "USERNAME"),
                    new PageWatermarkTextOption("Confidential", "CONFIDENTIAL"),
                    new PageWatermarkTextOption("Copy", "COPY"),
                    new PageWatermarkTextOption("Draft", "DRAFT"),
                    new PageWatermarkTextOption("Original", "ORIGINAL"),
                    new PageWatermarkTextOption("Sample", "SAMPLE"),
                    new PageWatermarkTextOption("Urgent", "URGENT"),
                }.Select<PrinterExtensionLibrary.IPrintSchemaOption, PrinterExtensionLibrary.IPrintSchemaOption>(o => new WrappedPrintSchemaOption(o, $"{Name}.{o.Name}"))
                .ToList();
            }
            catch
            {
                // ignored
            }

            // Reached only when building the list threw, so callers get an empty list rather than
            // null.
            return new PrinterExtensionLibrary.IPrintSchemaOption[0].ToList();
        }

        /// <summary>
        /// In-memory option: only Name and DisplayName carry data, Selected is a plain settable
        /// flag, and both XML members throw NotSupportedException.
        /// </summary>
        private class PageWatermarkTextOption :
            PrinterExtensionLibrary.IPrintSchemaOption,
            PrinterExtensionLibrary.IPrintSchemaDisplayableElement
        {
            public PageWatermarkTextOption(string name, string displayName)
            {
                Name = name;
                DisplayName = displayName;
            }

            public string Name { get; }
            public string XmlNamespace => throw new NotSupportedException();
            public string DisplayName { get; }
            public bool Selected { get; set; }
            public PrintSchemaConstrainedSetting Constrained { get; }
            public object GetXmlNode() => throw new NotSupportedException();
        }
    }
}
