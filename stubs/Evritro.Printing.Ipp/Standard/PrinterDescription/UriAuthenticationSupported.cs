// Stand-in for the maker's IPP library: "uri-authentication-supported", parallel to "printer-uri-supported".
namespace Evritro.Printing.Ipp.Standard.PrinterDescription
{
    public class UriAuthenticationSupported
    {
        public UriAuthenticationSupported(string[] supported)
        {
            Supported = supported;
        }

        public string[] Supported { get; }

        public override string ToString() => string.Join(",", Supported);
    }
}
