// Stand-in for AssetManagement's PrinterLifeCountStatus: one reading of a printer's life page counter and status.
using ElteLix.AssetManagement.Collectors;

namespace ElteLix.AssetManagement.Snmp
{
    public class PrinterLifeCountStatus
    {
        public int LifeCount { get; set; }
        public AssetDataEnums.PrinterStatus PrinterStatus { get; set; }
    }
}
