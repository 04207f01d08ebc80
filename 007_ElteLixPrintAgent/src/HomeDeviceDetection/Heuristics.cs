/*
 * A uint flags enum of observations covering network, directory server, DNS domain, machine type
 * and time of day. Several can be set at once to describe one situation.
 */
using System;
using System.Diagnostics.Tracing;

namespace ElteLix.PrintAgent.HomeDeviceDetection
{
    // Must be 2^N.
    [Flags]
    public enum Heuristics : uint
    {
        /// <summary>
        /// None is 0, and each other member is a single bit, so values combine with OR:
        /// VpnAdapterInUse|IsMobilePc is 8+8192 = 8200.
        /// </summary>
        None =                          0,
              HeuristicError        = 1,
              NetworkAsAtInstallation=2,
              DifferentNetworkAsAtInstallation= 4,
              VpnAdapterInUse       = 8,
              VpnAdapterNotInUse   = 16,

              AdServerAsAtInstallation     = 32,
              AdServerVisible              = 64,
              AdServerMissing              = 128,
              NoAdServer                   = 256,

              DnsDomainsAsAtInstallation    = 512,
              DnsDomainVisible              = 1024,
              /// <summary>
              /// These two take 524288 and 1048576, above the time-of-day bits, so a member's bit
              /// value does not follow its place in the declaration.
              /// </summary>
              DnsDomainMissing              = 524288,
              NoDnsDomain                   = 1048576,

              IsPrintServer                 = 2048,
              IsWorkstation                 = 4096,
              IsMobilePc                    = 8192,
              IsDesktopPc                  = 16384,

              AfterHours                    = 32768,
              OfficeHours                   = 65536,
              DeviceNormallyUsedAfterHours  = 131072,
              DeviceNormallyUsedOfficeHours = 262144,
        };

}
