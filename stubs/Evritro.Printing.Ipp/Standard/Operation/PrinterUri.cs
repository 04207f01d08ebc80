// Stand-in for the maker's IPP library: the "printer-uri" operation attribute.
namespace Evritro.Printing.Ipp.Standard.Operation
{
    public class PrinterUri
    {
        private PrinterUri(System.Uri value)
        {
            Value = value;
        }

        public System.Uri Value { get; }

        public static explicit operator PrinterUri(System.Uri value) => value == null ? null : new PrinterUri(value);

        public override string ToString() => Value.ToString();
    }
}
