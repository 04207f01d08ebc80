// Stand-in for the maker's Beacon job contracts: page orientation.
namespace Beacon.Contracts
{
    public enum Orientation
    {
        Portrait = 0, Landscape = 1
    }
}
