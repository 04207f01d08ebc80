// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DriverConfig (maker's library, not in the repository).
using System;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>
    /// A saved queue configuration of a driver.
    /// </summary>
    public class DriverConfig
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
