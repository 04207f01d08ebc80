// Stand-in for ElteLix.SecurePullPrint.Core.IppQueueConfiguration (maker's library, not in the repository).
using System.Collections.Generic;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>IPP options chosen for a queue, keyword to value (e.g. "sides-default" to "two-sided-long-edge").</summary>
    public class IppQueueConfiguration
    {
        public Dictionary<string, string> SelectedOptions { get; set; } = new Dictionary<string, string>();
    }
}
