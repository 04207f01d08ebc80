using System;

namespace FendeNor.Library.Helpers.Models
{
    /// <summary>
    /// Retries of IPP operations while a printer is busy or unreachable, and polling of a sent job.
    /// </summary>
    public class IppProxySettings
    {
        public RetrySettings OperationRetry { get; set; } = new RetrySettings { Period = TimeSpan.FromSeconds(30), Interval = TimeSpan.FromSeconds(3) };
        public RetrySettings JobMonitoringRetry { get; set; } = new RetrySettings { Period = TimeSpan.FromMinutes(10), Interval = TimeSpan.FromSeconds(2) };
    }
}
