// Stand-in for the maker's IPP library: "document-creation-attributes-supported" (attribute names).
namespace Evritro.Printing.Ipp.Standard.PrinterDescription
{
    public class DocumentCreationAttributesSupported
    {
        private DocumentCreationAttributesSupported(string[] supported)
        {
            Supported = supported;
        }

        public string[] Supported { get; }

        public static explicit operator DocumentCreationAttributesSupported(string[] supported) => supported == null ? null : new DocumentCreationAttributesSupported(supported);

        public static explicit operator string[](DocumentCreationAttributesSupported value) => value?.Supported;
    }
}
