// Stand-in for the maker's Beacon job contracts: who supplied the counts.
namespace Beacon.Contracts
{
    public enum Source
    {
        OperatingSystem
    }
}
