using System;
using FendeNorDriverUI.PrinterExtensionLibrary;

namespace FendeNorDriverUI.Models
{
    /// <summary>
    /// A preference shown as a number between Min and Max.
    /// </summary>
    public abstract class PrinterPreferenceCounter : PrinterPreference
    {
        protected PrinterPreferenceCounter(string name, IPrintSchemaTicket printSchemaTicket)
            : base(name)
        {
            PrintSchemaTicket = printSchemaTicket ?? throw new ArgumentNullException(nameof(printSchemaTicket));
        }

        public IPrintSchemaTicket PrintSchemaTicket { get; }

        public abstract uint Value { get; set; }

        public abstract uint Min { get; }

        public abstract uint Max { get; }
    }

    /// <summary>
    /// The job's number of copies, within the range the capabilities give.
    /// </summary>
    public class PrinterPreferenceJobCopiesAllDocuments : PrinterPreferenceCounter
    {
        private readonly IPrintSchemaCapabilities _capabilities;

        public PrinterPreferenceJobCopiesAllDocuments(IPrintSchemaTicket printSchemaTicket, IPrintSchemaCapabilities capabilities)
            : base("JobCopiesAllDocuments", printSchemaTicket)
        {
            _capabilities = capabilities;
        }

        public override string DisplayName => "Copies";

        public override uint Value
        {
            get => PrintSchemaTicket.JobCopiesAllDocuments;
            set
            {
                var was = PrintSchemaTicket.JobCopiesAllDocuments;
                if (was == value)
                {
                    return;
                }
                PrintSchemaTicket.JobCopiesAllDocuments = value;
                OnPropertyChanged(nameof(Value), was, value);
            }
        }

        public override uint Min => _capabilities?.JobCopiesAllDocumentsMinValue ?? 1;

        public override uint Max => _capabilities?.JobCopiesAllDocumentsMaxValue ?? 1;
    }

    /// <summary>
    /// The copies of each page, an integer parameter of the ticket.
    /// </summary>
    public class PrinterPreferenceDocumentCopiesAllPages : PrinterPreferenceCounter
    {
        private readonly IPrintSchemaParameterInitializer _printSchemaParameterInitializer;

        public PrinterPreferenceDocumentCopiesAllPages(IPrintSchemaTicket printSchemaTicket)
            : base("DocumentCopiesAllPages", printSchemaTicket)
        {
            _printSchemaParameterInitializer = PrintSchemaTicket.GetParameterInitializer(Name);
            IsEnabled = _printSchemaParameterInitializer != null;
        }

        public override string DisplayName => "Copies for All Pages";

        public override uint Value
        {
            get => (uint)(_printSchemaParameterInitializer?.IntegerValue ?? 1);
            set
            {
                if (_printSchemaParameterInitializer == null || Value == value)
                {
                    return;
                }
                var was = Value;
                _printSchemaParameterInitializer.IntegerValue = (int)value;
                OnPropertyChanged(nameof(Value), was, value);
            }
        }

        public override uint Min => 1;

        public override uint Max => 9999;
    }
}
