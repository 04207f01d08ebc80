// Stand-in for ElteLix.Library's JobNotifyField: the JOB_NOTIFY_FIELD_* values a printer change monitor reports.
namespace ElteLix.Library
{
    public enum JobNotifyField
    {
        Status = 0x0A,
    }
}
