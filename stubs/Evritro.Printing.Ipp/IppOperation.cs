// Stand-in for the maker's IPP library: operation ids (RFC 8011 5.4.15).
namespace Evritro.Printing.Ipp
{
    public enum IppOperation : short
    {
        PrintJob = 0x0002,
        ValidateJob = 0x0004,
        CreateJob = 0x0005,
        SendDocument = 0x0006,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetPrinterAttributes = 0x000B
    }
}
