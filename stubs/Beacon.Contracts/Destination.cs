// Stand-in for the maker's Beacon job contracts: where a printer sends its jobs.
namespace Beacon.Contracts
{
    public class Destination
    {
        public DestinationType Type { get; set; }
    }
}
