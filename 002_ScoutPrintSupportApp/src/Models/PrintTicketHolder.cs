using ScoutPrintSupportApp.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Printing.PrintSupport;
using Windows.Graphics.Printing.PrintTicket;

namespace ScoutPrintSupportApp.Models
{
    /// <summary>
    /// Reads features from the print ticket of a print-support settings session and writes the edited ones back to it.
    /// </summary>
    public class PrintTicketHolder : IPrintTicketHolder
    {
        private readonly PrintSupportSettingsUISession _session;
        private readonly WorkflowPrintTicket _printTicket;
        private readonly PrintTicketCapabilities _capabilities;

        public PrintTicketHolder(PrintSupportSettingsUISession session)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _printTicket = session.SessionPrintTicket;
            _capabilities = _printTicket.GetCapabilities();
        }

        public PrintFeatureAsOptions GetFeatureAsOptions(string qualifiedName, IDisplayNameProvider displayNameProvider = null)
        {
            var (name, xmlNamespace) = Namespaces.Resolve(qualifiedName);
            var capability = _capabilities.GetFeature(name, xmlNamespace);
            var feature = _printTicket.GetFeature(name, xmlNamespace);
            if (capability == null || feature == null)
            {
                Logger.LogVerbose($"[PrintTicketHolder.GetFeatureAsOptions] Feature {qualifiedName} not in the ticket.");
                return null;
            }

            displayNameProvider ??= DisplayNameProvider.Instance;
            var options = capability.Options
                .Select(option => (IPrintOption)new PrintOption(QualifiedName(option.XmlNamespace, option.Name),
                    displayNameProvider.GetDisplayName(option.Name, name) ?? option.DisplayName))
                .ToList();

            var selected = feature.GetSelectedOption();
            var selectedOption = selected == null
                ? null
                : options.FirstOrDefault(o => o.Name == QualifiedName(selected.XmlNamespace, selected.Name));

            return new PrintFeatureAsOptions(options, selectedOption);
        }

        public PrintFeatureAsCounter GetFeatureAsCounter(string qualifiedName)
        {
            var (name, xmlNamespace) = Namespaces.Resolve(qualifiedName);
            var definition = _capabilities.GetParameterDefinition(name, xmlNamespace);
            var initializer = _printTicket.GetParameterInitializer(name, xmlNamespace);
            if (definition == null)
            {
                Logger.LogVerbose($"[PrintTicketHolder.GetFeatureAsCounter] Parameter {qualifiedName} not in the capabilities.");
                return null;
            }

            int? selected = initializer?.Value?.Type == PrintTicketValueType.Integer ? initializer.Value.GetValueAsInteger() : null;
            return new PrintFeatureAsCounter(definition.RangeMin, definition.RangeMax, selected);
        }

        public async Task CommitChangesAsync(IEnumerable<IPrintFeatureGroup> featureGroups)
        {
            foreach (var feature in featureGroups.SelectMany(g => g.PrintFeatures).Where(f => f.IsChanged))
            {
                var (name, xmlNamespace) = Namespaces.Resolve(feature.Name);
                switch (feature)
                {
                    case IPrintFeatureCounter counter when counter.Value.HasValue:
                        _printTicket.SetParameterInitializerAsInteger(name, xmlNamespace, counter.Value.Value);
                        break;
                    case IPrintFeatureBoolean boolean:
                        SelectOption(name, xmlNamespace, boolean.GetUnderlyingOptionName());
                        break;
                    case IPrintFeatureOptions options:
                        SelectOption(name, xmlNamespace, options.SelectedOption?.Name);
                        break;
                }
            }

            await _printTicket.NotifyXmlChangedAsync();
            var validation = await _printTicket.ValidateAsync();
            if (!validation.Validated)
            {
                throw new InvalidOperationException($"The print ticket is not valid: 0x{validation.ExtendedError.HResult:X8}", validation.ExtendedError);
            }

            _session.UpdatePrintTicket(_printTicket);
        }

        private void SelectOption(string featureName, string featureNamespace, string qualifiedOptionName)
        {
            if (qualifiedOptionName == null)
            {
                return;
            }

            var (optionName, optionNamespace) = Namespaces.Resolve(qualifiedOptionName);
            var feature = _printTicket.GetFeature(featureName, featureNamespace);
            var option = _capabilities.GetFeature(featureName, featureNamespace)?.GetOption(optionName, optionNamespace ?? featureNamespace);
            if (feature != null && option != null)
            {
                feature.SetSelectedOption(option);
            }
        }

        /// <summary>
        /// Gives the "psk:Name" form that the features and Namespaces.Resolve use.
        /// </summary>
        private static string QualifiedName(string xmlNamespace, string name)
        {
            var alias = Namespaces.KnownNameSpaces.FirstOrDefault(x => x.Value == xmlNamespace).Key;
            return (alias?.ToLowerInvariant() ?? xmlNamespace) + ":" + name;
        }
    }
}
