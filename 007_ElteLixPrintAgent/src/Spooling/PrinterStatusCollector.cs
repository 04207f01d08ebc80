using ElteLix.AssetManagement.Collectors;

namespace ElteLix.PrintAgent.Spooling
{
    /// <summary>
    /// Reads a printer's SNMP status the way the device monitor needs it: printing, idle or neither.
    /// </summary>
    public static class PrinterStatusCollector
    {
        /// <summary>The status the monitor works with; a warming-up printer is on its way to print.</summary>
        public static AssetDataEnums.PrinterStatus GetStatus(AssetDataEnums.PrinterStatus status) =>
            status == AssetDataEnums.PrinterStatus.Warmup ? AssetDataEnums.PrinterStatus.Printing : status;

        public static bool IsPrinterPrinting(AssetDataEnums.PrinterStatus status) => status == AssetDataEnums.PrinterStatus.Printing;

        public static bool IsPrinterIdle(AssetDataEnums.PrinterStatus status) => status == AssetDataEnums.PrinterStatus.Idle;

        /// <summary>True for a known status other than printing (idle or in error); unknown tells nothing.</summary>
        public static bool IsPrinterNotPrinting(AssetDataEnums.PrinterStatus status) =>
            status == AssetDataEnums.PrinterStatus.Idle || status == AssetDataEnums.PrinterStatus.InErrorState;

        public static string GetFriendlyName(AssetDataEnums.PrinterStatus status)
        {
            switch (status)
            {
                case AssetDataEnums.PrinterStatus.Idle: return "Idle";
                case AssetDataEnums.PrinterStatus.Printing: return "Printing";
                case AssetDataEnums.PrinterStatus.Warmup: return "Warming up";
                case AssetDataEnums.PrinterStatus.InErrorState: return "Error";
                default: return "Unknown";
            }
        }
    }
}
