/*
 * Shows the watermark text colour's alpha as a 0 to 100 percentage counter. The constructor parses
 * the ticket's string parameter, or the built-in default, as hex RRGGBB or AARRGGBB. The setter
 * rescales the percentage to an alpha byte, keeps the RGB, and writes the colour back as
 * #AARRGGBB.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Globalization;
using Serilog;

namespace FendeNorDriverUI.Models
{
    public class PrinterPreferencePageWatermarkTextColor : PrinterPreferenceCounter
    {
        private readonly PrinterExtensionLibrary.IPrintSchemaParameterInitializer _printSchemaParameterInitializer;
        private const string DefaultValue = "#80989898";
        private uint _alpha;
        private Color _color;

        public PrinterPreferencePageWatermarkTextColor(PrinterExtensionLibrary.IPrintSchemaTicket printSchemaTicket, PrinterExtensionLibrary.IPrintSchemaCapabilities capabilities)
            : base($"PageWatermarkTextColor", printSchemaTicket)
        {
            _printSchemaParameterInitializer = PrintSchemaTicket.GetParameterInitializer(Name);
            
            // Leading and trailing '#' characters are removed; any length other than 6 is parsed
            // as eight digits AARRGGBB.
            var stringInColorFormat = (_printSchemaParameterInitializer?.StringValue ?? DefaultValue).Trim(new[] {'#'});
            if (stringInColorFormat.Length == 6)
            {
                _color = Color.FromArgb(255, int.Parse(stringInColorFormat.Substring(0, 2), NumberStyles.HexNumber), int.Parse(stringInColorFormat.Substring(2, 2), NumberStyles.HexNumber), int.Parse(stringInColorFormat.Substring(4, 2), NumberStyles.HexNumber));
            }
            else
            {
                _color = Color.FromArgb(
                    int.Parse(stringInColorFormat.Substring(0, 2), NumberStyles.HexNumber),
                    int.Parse(stringInColorFormat.Substring(2, 2), NumberStyles.HexNumber),
                    int.Parse(stringInColorFormat.Substring(4, 2), NumberStyles.HexNumber),
                    int.Parse(stringInColorFormat.Substring(6, 2), NumberStyles.HexNumber));
            }

            // Integer division scales alpha to a percentage; for example, alpha 0x80 (128) gives
            // 128*100/255 = 50.
            _alpha = Math.Min((uint)(_color.A * 100 / 255), 100);
        }

        public override string DisplayName => "Transparency %";
        public override uint Min => 0;
        public override uint Max => 100;

        public override uint Value
        {
            get => _alpha;
            set
            {
                // Ignored when unchanged or when there is no initializer, so _alpha only moves
                // when the new colour can be stored.
                if (_alpha == value || _printSchemaParameterInitializer == null)
                {
                    return;
                }
                _alpha = value;
                // For example, 50 gives 255*0.5 = 127.5, which truncates to 127; reparsing that
                // gives 49, so a round trip can drift by one.
                var alpha = 255 * (_alpha / 100.0);
                _color = Color.FromArgb((int)alpha, _color);

                var currentValue = _printSchemaParameterInitializer.StringValue;
                // ToArgb packs A, R, G, B into an int; on a little-endian machine GetBytes yields
                // them reversed, so Reverse restores A, R, G, B order for the hex string.
                _printSchemaParameterInitializer.StringValue = $"#{string.Join("", BitConverter.GetBytes(_color.ToArgb()).Reverse().Select(x => x.ToString("X2")))}";
                OnPropertyChanged(nameof(Value), currentValue, _printSchemaParameterInitializer.StringValue);
            }
        }
    }
}
