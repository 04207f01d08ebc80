// Stand-in for the maker's Beacon job contracts: where a job came from.
namespace Beacon.Contracts
{
    public enum JobSource
    {
        Windows
    }
}
