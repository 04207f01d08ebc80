// Stand-in for ElteLix.Library's ListPrinterOptions: which printers a listing returns.
namespace ElteLix.Library
{
    public enum ListPrinterOptions
    {
        All,
    }
}
