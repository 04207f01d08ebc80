// Stand-in for the maker's IPP library: operation ids (RFC 8011 5.4.15).
namespace Evritro.Printing.Ipp
{
    public enum IppOperation : short
    {
        PrintJob = 0x0002,
        PrintUri = 0x0003,
        ValidateJob = 0x0004,
        CreateJob = 0x0005,
        SendDocument = 0x0006,
        SendUri = 0x0007,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetJobs = 0x000A,
        GetPrinterAttributes = 0x000B,
        HoldJob = 0x000C,
        ReleaseJob = 0x000D,
        RestartJob = 0x000E,
        PausePrinter = 0x0010,
        ResumePrinter = 0x0011,
        PurgeJobs = 0x0012,
        CloseJob = 0x003B,
        IdentifyPrinter = 0x003C
    }
}
