// Stand-in for PsLib's PsLibNames: the names under which collected printer data is kept.
namespace ElteLix.PsLib
{
    public static class PsLibNames
    {
        public const string kPrinterManufacturerKey = "manufacturer";
        public const string kPrinterModelKey = "model";
        public const string kPrinterSerialNoKey = "serialnumber";
    }
}
