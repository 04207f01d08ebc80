// Stand-in for the maker's Beacon job contracts: kind of destination.
namespace Beacon.Contracts
{
    public enum DestinationType
    {
        Ignore
    }
}
