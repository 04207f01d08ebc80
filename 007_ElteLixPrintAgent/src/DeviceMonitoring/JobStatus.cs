namespace ElteLix.PrintAgent.DeviceMonitoring
{
    /// <summary>
    /// Whether the device printed a monitored job, as judged at the end of the job.
    /// </summary>
    public enum JobStatus
    {
        NotYetDetermined,
        Printed,
        NotPrinted
    }
}
