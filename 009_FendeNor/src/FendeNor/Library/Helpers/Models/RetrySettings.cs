using System;

namespace FendeNor.Library.Helpers.Models
{
    public class RetrySettings
    {
        public TimeSpan Period { get; set; }
        public TimeSpan Interval { get; set; }
    }
}
