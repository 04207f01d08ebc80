// Stand-in for ElteLix.Library's PrinterNotifyField: the PRINTER_NOTIFY_FIELD_* values a printer change monitor can report.
namespace ElteLix.Library
{
    public enum PrinterNotifyField
    {
        Status = 0x12,
    }
}
