/*
 * Two counter preferences, watermark font size and text angle, each backed by an integer parameter
 * initializer in the ticket and a parameter definition in the capabilities. Value reads the
 * ticket's integer, or a fixed default when the ticket has no initializer, and writes changes
 * straight back to the initializer. Min, Max and DisplayName come from the definition.
 */
namespace FendeNorDriverUI.Models
{
    public class PrinterPreferencePageWatermarkFontSize : PrinterPreferenceCounter
    {
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterInitializer _printSchemaParameterInitializer;
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterDefinition _printSchemaParameterDefinition;
        /// <summary>
        /// Reported as the value only while the ticket has no initializer for this parameter.
        /// </summary>
        private const int DefaultValue = 96;

        public PrinterPreferencePageWatermarkFontSize(PrinterExtensionLibrary.IPrintSchemaTicket printSchemaTicket, PrinterExtensionLibrary.IPrintSchemaCapabilities capabilities)
            : base($"PageWatermarkTextFontSize", printSchemaTicket)
        {
            _printSchemaParameterInitializer = PrintSchemaTicket.GetParameterInitializer(Name);
            // The capabilities must not be null, because they are used here without a check.
            _printSchemaParameterDefinition = capabilities.GetParameterDefinition(Name);
        }

        public override uint Value
        {
            get => (uint)(_printSchemaParameterInitializer?.IntegerValue ?? DefaultValue);
            set
            {
                var currentValue = _printSchemaParameterInitializer?.IntegerValue ?? DefaultValue;
                // A set is dropped when the value is unchanged or when there is no initializer, so
                // without one the counter stays at the default and raises no change event.
                if (currentValue == (int)value || _printSchemaParameterInitializer?.IntegerValue == null)
                {
                    return;
                }
                
                _printSchemaParameterInitializer.IntegerValue = (int)value;
                OnPropertyChanged(nameof(Value));
            }
        }
        /// <summary>
        /// Unlike Value, these members read the definition without a null check, so they need the
        /// capabilities to define this parameter.
        /// </summary>
        public override uint Min => (uint)_printSchemaParameterDefinition.RangeMin;
        public override uint Max => (uint)_printSchemaParameterDefinition.RangeMax;
        public override string DisplayName => _printSchemaParameterDefinition.DisplayName;
    }

    /// <summary>
    /// Same structure as the font-size counter; only the parameter name and the default differ.
    /// </summary>
    public class PrinterPreferencePageWatermarkTextAngle : PrinterPreferenceCounter
    {
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterInitializer _printSchemaParameterInitializer;
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterDefinition _printSchemaParameterDefinition;
        /// <summary>
        /// Default angle used while the ticket has no initializer.
        /// </summary>
        private const int DefaultValue = 300;

        public PrinterPreferencePageWatermarkTextAngle(PrinterExtensionLibrary.IPrintSchemaTicket printSchemaTicket, PrinterExtensionLibrary.IPrintSchemaCapabilities capabilities)
            : base($"PageWatermarkTextAngle", printSchemaTicket)
        {
            _printSchemaParameterInitializer = PrintSchemaTicket.GetParameterInitializer(Name);
            _printSchemaParameterDefinition = capabilities.GetParameterDefinition(Name);
        }

        public override uint Value
        {
            get => (uint)(_printSchemaParameterInitializer?.IntegerValue ?? DefaultValue);
            set
            {
                var currentValue = _printSchemaParameterInitializer?.IntegerValue ?? DefaultValue;
                // Same guard as the font size: an unchanged value or a missing initializer leaves
                // the ticket untouched.
                if (currentValue == (int)value || _printSchemaParameterInitializer?.IntegerValue == null)
                {
                    return;
                }
                
                _printSchemaParameterInitializer.IntegerValue = (int)value;
                OnPropertyChanged(nameof(Value));
            }
        }
        public override uint Min => (uint)_printSchemaParameterDefinition.RangeMin;
        public override uint Max => (uint)_printSchemaParameterDefinition.RangeMax;
        public override string DisplayName => _printSchemaParameterDefinition.DisplayName;
    }
}
