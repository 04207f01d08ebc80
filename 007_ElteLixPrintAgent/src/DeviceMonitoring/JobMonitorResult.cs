/*
 * JobState lists the stages of a monitored job, running from Spooling to Complete. MonitorResult
 * lists the ways a monitoring attempt can end, from query failures to agreeing or replaced page
 * counts.
 */
namespace ElteLix.PrintAgent.DeviceMonitoring
{
    public enum JobState
    {
        Unknown,
        Spooling,
        WaitingForPrinterIdle,
        WaitingToPrint,
        Printing,
        Printed,
        CompleteWaitingForIdle,
        Complete,
    };

    public enum MonitorResult
    {
        Unknown,
        ErrorState,
        DeviceAddressChanged,
        DeviceQueryFailure,
        AlreadyTrackingJob,
        AnotherJobStarted,
        MissedInitialIdle,
        MissedPrintingState,
        NoJobDetected,
        EnoughPagesPrinted,
        StillPrinting,
        SmallJob,
        NoPageCountValue,
        NoLifeCountValue,
        CountsAgree,
        ReplacePageCount
    }
}
