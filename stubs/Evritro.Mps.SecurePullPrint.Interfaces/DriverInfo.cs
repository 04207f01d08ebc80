// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DriverInfo (maker's library, not in the repository).
using System;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>
    /// An installed printer driver as reported to the cloud service.
    /// </summary>
    public class DriverInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Manufacturer { get; set; }
        public string OS { get; set; }
        public string Processor { get; set; }
        public string Type { get; set; }
        public DriverConfig[] Configurations { get; set; }
    }
}
