// Stand-in for the maker's IPP library: "job-creation-attributes-supported" (attribute names).
namespace Evritro.Printing.Ipp.Standard.PrinterDescription
{
    public class JobCreationAttributesSupported
    {
        private JobCreationAttributesSupported(string[] supported)
        {
            Supported = supported;
        }

        public string[] Supported { get; }

        public static explicit operator JobCreationAttributesSupported(string[] supported) => supported == null ? null : new JobCreationAttributesSupported(supported);

        public static explicit operator string[](JobCreationAttributesSupported value) => value?.Supported;
    }
}
