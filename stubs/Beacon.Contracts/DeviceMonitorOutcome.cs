// Stand-in for the maker's Beacon job contracts: what device monitoring found.
namespace Beacon.Contracts
{
    public enum DeviceMonitorOutcome
    {
        Unknown
    }
}
