// Stand-in for the maker's Beacon job contracts: the user who printed.
namespace Beacon.Contracts
{
    public class User
    {
        public string Name { get; set; }
        public string Domain { get; set; }
    }
}
