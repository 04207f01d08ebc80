// Stand-in for the maker's Beacon job contracts: the machine a printer is installed on.
namespace Beacon.Contracts
{
    public class Machine
    {
        public string Name { get; set; }
    }
}
