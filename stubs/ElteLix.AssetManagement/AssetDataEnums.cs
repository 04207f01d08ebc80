// Stand-in for AssetManagement's collector enums.
namespace ElteLix.AssetManagement.Collectors
{
    public static class AssetDataEnums
    {
        /// <summary>Printer status as the Host Resources MIB reports it, plus the error state.</summary>
        public enum PrinterStatus
        {
            Unknown,
            Other,
            Idle,
            Printing,
            Warmup,
            InErrorState,
        }
    }
}
