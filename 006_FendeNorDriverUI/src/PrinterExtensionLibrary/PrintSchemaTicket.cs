using System;
using System.Linq;
using System.Threading.Tasks;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    public class PrintSchemaTicket : IPrintSchemaTicket
    {
        private readonly PrinterExtensionLib.IPrintSchemaTicket _ticket;

        public PrintSchemaTicket(object comTicket)
        {
            _ticket = (PrinterExtensionLib.IPrintSchemaTicket)comTicket;
        }

        public IPrintSchemaFeature GetFeatureByKeyName(string keyName) => PrintSchemaFeature.Wrap(_ticket.GetFeatureByKeyName(keyName));

        public IPrintSchemaFeature GetFeature(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace) =>
            PrintSchemaFeature.Wrap(_ticket.GetFeature(name, xmlNamespace));

        public IPrintSchemaCapabilities GetCapabilities()
        {
            var capabilities = _ticket.GetCapabilities();
            return capabilities == null ? null : new PrintSchemaCapabilities(capabilities);
        }

        /// <summary>
        /// Null when the ticket has no such parameter or only knows the first version of the ticket interface.
        /// </summary>
        public IPrintSchemaParameterInitializer GetParameterInitializer(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace)
        {
            var initializer = (_ticket as PrinterExtensionLib.IPrintSchemaTicket2)?.GetParameterInitializer(name, xmlNamespace);
            return initializer == null ? null : new PrintSchemaParameterInitializer(initializer);
        }

        public uint JobCopiesAllDocuments
        {
            get => _ticket.JobCopiesAllDocuments;
            set => _ticket.JobCopiesAllDocuments = value;
        }

        public Task<int> CommitAsync()
        {
            var completion = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            _ticket.CommitAsync(_ticket, out var operation);
            operation.Completed += (ticket, hrOperation) => completion.TrySetResult(hrOperation);
            operation.Start();
            return completion.Task;
        }
    }

    internal class PrintSchemaCapabilities : IPrintSchemaCapabilities
    {
        private readonly PrinterExtensionLib.IPrintSchemaCapabilities _capabilities;

        public PrintSchemaCapabilities(PrinterExtensionLib.IPrintSchemaCapabilities capabilities)
        {
            _capabilities = capabilities;
        }

        public IPrintSchemaFeature GetFeatureByKeyName(string keyName) => PrintSchemaFeature.Wrap(_capabilities.GetFeatureByKeyName(keyName));

        public IPrintSchemaFeature GetFeature(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace) =>
            PrintSchemaFeature.Wrap(_capabilities.GetFeature(name, xmlNamespace));

        public IPrintSchemaOption[] GetOptions(IPrintSchemaFeature feature)
        {
            var options = _capabilities.GetOptions(((PrintSchemaFeature)feature).ComFeature);
            return options == null
                ? Array.Empty<IPrintSchemaOption>()
                : options.Cast<PrinterExtensionLib.IPrintSchemaOption>().Select(o => (IPrintSchemaOption)new PrintSchemaOption(o)).ToArray();
        }

        public IPrintSchemaParameterDefinition GetParameterDefinition(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace)
        {
            var definition = (_capabilities as PrinterExtensionLib.IPrintSchemaCapabilities2)?.GetParameterDefinition(name, xmlNamespace);
            return definition == null ? null : new PrintSchemaParameterDefinition(definition);
        }

        public uint JobCopiesAllDocumentsMinValue => _capabilities.JobCopiesAllDocumentsMinValue;

        public uint JobCopiesAllDocumentsMaxValue => _capabilities.JobCopiesAllDocumentsMaxValue;
    }

    internal class PrintSchemaFeature : IPrintSchemaFeature
    {
        internal PrinterExtensionLib.IPrintSchemaFeature ComFeature { get; }

        private PrintSchemaFeature(PrinterExtensionLib.IPrintSchemaFeature feature)
        {
            ComFeature = feature;
        }

        internal static IPrintSchemaFeature Wrap(PrinterExtensionLib.IPrintSchemaFeature feature) =>
            feature == null ? null : new PrintSchemaFeature(feature);

        public string Name => ComFeature.Name;
        public string XmlNamespace => ComFeature.NamespaceUri;
        public string DisplayName => ComFeature.DisplayName;

        public IPrintSchemaOption SelectedOption
        {
            get => ComFeature.SelectedOption == null ? null : new PrintSchemaOption(ComFeature.SelectedOption);
            set => ComFeature.SelectedOption = ((PrintSchemaOption)value).ComOption;
        }
    }

    internal class PrintSchemaOption : IPrintSchemaOption
    {
        internal PrinterExtensionLib.IPrintSchemaOption ComOption { get; }

        public PrintSchemaOption(PrinterExtensionLib.IPrintSchemaOption option)
        {
            ComOption = option;
        }

        public string Name => ComOption.Name;
        public string XmlNamespace => ComOption.NamespaceUri;
        public string DisplayName => ComOption.DisplayName;
        public bool Selected => ComOption.Selected != 0;
        public PrintSchemaConstrainedSetting Constrained => (PrintSchemaConstrainedSetting)ComOption.Constrained;
        public object GetXmlNode() => ComOption.XmlNode;
    }

    internal class PrintSchemaParameterInitializer : IPrintSchemaParameterInitializer
    {
        private readonly PrinterExtensionLib.IPrintSchemaParameterInitializer _initializer;

        public PrintSchemaParameterInitializer(PrinterExtensionLib.IPrintSchemaParameterInitializer initializer)
        {
            _initializer = initializer;
        }

        public int? IntegerValue
        {
            get => _initializer.get_Value() is int value ? value : null;
            set => Set(value);
        }

        public string StringValue
        {
            get => _initializer.get_Value() as string;
            set => Set(value);
        }

        private void Set(object value) => _initializer.set_Value(ref value);
    }

    internal class PrintSchemaParameterDefinition : IPrintSchemaParameterDefinition
    {
        private readonly PrinterExtensionLib.IPrintSchemaParameterDefinition _definition;

        public PrintSchemaParameterDefinition(PrinterExtensionLib.IPrintSchemaParameterDefinition definition)
        {
            _definition = definition;
        }

        public string DisplayName => _definition.DisplayName;
        public int RangeMin => _definition.RangeMin;
        public int RangeMax => _definition.RangeMax;
    }
}
