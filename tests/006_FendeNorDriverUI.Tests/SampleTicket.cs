using System;
using System.Collections.Generic;
using System.Linq;
using PrinterExtensionLib;

namespace FendeNorDriverUI.Tests
{
    /// <summary>
    /// A print ticket as the print system hands it in, with the features and parameters of 014's sample ticket.
    /// </summary>
    internal class SampleTicket : IPrintSchemaTicket2, IPrintSchemaCapabilities2
    {
        private const string Psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
        public readonly Dictionary<string, Feature> Features = new();
        public readonly Dictionary<string, Parameter> Parameters = new();
        public bool Committed;

        public SampleTicket()
        {
            Add("PageMediaSize", "ISOA4", "ISOA4", "ISOA3", "ISOA5");
            Add("PageOutputColor", "Color", "Color", "Grayscale");
            Add("DocumentCollate", "Uncollated", "Collated", "Uncollated");
            Add("PageWatermark", "Text", "None", "Text");
            Parameters["PageWatermarkTextText"] = new Parameter("PageWatermarkTextText", "CONFIDENTIAL");
            Parameters["PageWatermarkTextColor"] = new Parameter("PageWatermarkTextColor", "#77FFDAB9");
            Parameters["PageWatermarkTextFontSize"] = new Parameter("PageWatermarkTextFontSize", 96);
            Parameters["PageWatermarkTextAngle"] = new Parameter("PageWatermarkTextAngle", 300);
            JobCopiesAllDocuments = 1;
        }

        private void Add(string name, string selected, params string[] options) => Features[name] = new Feature(name, selected, options);

        public IPrintSchemaFeature GetFeatureByKeyName(string bstrKeyName) => Features.GetValueOrDefault(bstrKeyName.Split(':').Last());
        public IPrintSchemaFeature GetFeature(string bstrName, string bstrNamespaceUri = Psk) => bstrNamespaceUri == Psk ? Features.GetValueOrDefault(bstrName) : null;
        public IPrintSchemaCapabilities GetCapabilities() => this;
        public IPrintSchemaParameterInitializer GetParameterInitializer(string bstrName, string bstrNamespaceUri = Psk) => Parameters.GetValueOrDefault(bstrName);
        public uint JobCopiesAllDocuments { get; set; }
        public void NotifyXmlChanged() { }
        public void ValidateAsync(out PrintSchemaAsyncOperation ppAsyncOperation) => throw new NotSupportedException();
        public void CommitAsync(IPrintSchemaTicket pPrintTicketCommit, out PrintSchemaAsyncOperation ppAsyncOperation) => ppAsyncOperation = new Operation(this);
        public object XmlNode => null;
        public string Name => "PrintTicket";
        public string NamespaceUri => null;

        public IPrintSchemaPageImageableSize PageImageableSize => null;
        public uint JobCopiesAllDocumentsMinValue => 1;
        public uint JobCopiesAllDocumentsMaxValue => 99;
        public IPrintSchemaOption GetSelectedOptionInPrintTicket(IPrintSchemaFeature pFeature) => pFeature.SelectedOption;
        public IPrintSchemaOptionCollection GetOptions(IPrintSchemaFeature pFeature) => (Feature)pFeature;
        public IPrintSchemaParameterDefinition GetParameterDefinition(string bstrName, string bstrNamespaceUri = Psk) =>
            bstrName switch
            {
                "PageWatermarkTextFontSize" => new Definition("Font size", 8, 200),
                "PageWatermarkTextAngle" => new Definition("Angle", 0, 359),
                _ => new Definition(bstrName, 0, 0),
            };

        private class Operation : PrintSchemaAsyncOperation
        {
            private readonly SampleTicket _ticket;
            public Operation(SampleTicket ticket) => _ticket = ticket;
            public event IPrintSchemaAsyncOperationEvent_CompletedEventHandler Completed;
            public void Start() { _ticket.Committed = true; Completed?.Invoke(_ticket, 0x40001); }
            public void Cancel() { }
        }

        internal class Feature : IPrintSchemaFeature, IPrintSchemaOptionCollection
        {
            private readonly Option[] _options;
            public Feature(string name, string selected, string[] options)
            {
                Name = name;
                _options = options.Select(o => new Option(o)).ToArray();
                SelectedOption = _options.First(o => o.Name == selected);
            }
            public IPrintSchemaOption SelectedOption { get; set; }
            public tagPrintSchemaSelectionType SelectionType => tagPrintSchemaSelectionType.PrintSchemaSelectionType_PickOne;
            public int DisplayUI => 1;
            public IPrintSchemaOption GetOption(string bstrName, string bstrNamespaceUri = Psk) => _options.FirstOrDefault(o => o.Name == bstrName);
            public string DisplayName => Name;
            public object XmlNode => null;
            public string Name { get; }
            public string NamespaceUri => Psk;
            public uint Count => (uint)_options.Length;
            public IPrintSchemaOption GetAt(uint ulIndex) => _options[ulIndex];
            public System.Collections.IEnumerator GetEnumerator() => _options.GetEnumerator();
        }

        private class Option : IPrintSchemaOption
        {
            public Option(string name) => Name = name;
            public int Selected => 0;
            public tagPrintSchemaConstrainedSetting Constrained => tagPrintSchemaConstrainedSetting.PrintSchemaConstrainedSetting_None;
            public object GetPropertyValue(string bstrName, string bstrNamespaceUri = Psk) => null;
            public string DisplayName => Name;
            public object XmlNode => null;
            public string Name { get; }
            public string NamespaceUri => Psk;
        }

        internal class Parameter : IPrintSchemaParameterInitializer
        {
            public object Value;
            public Parameter(string name, object value) { Name = name; Value = value; }
            public object get_Value() => Value;
            public void set_Value(ref object pVar) => Value = pVar;
            public object XmlNode => null;
            public string Name { get; }
            public string NamespaceUri => Psk;
        }

        private record Definition(string DisplayName, int RangeMin, int RangeMax) : IPrintSchemaParameterDefinition
        {
            public object XmlNode => null;
            public string Name => DisplayName;
            public string NamespaceUri => Psk;
        }
    }
}
