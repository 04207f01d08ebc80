// Stand-in for the maker's Beacon job contracts: the printing application.
namespace Beacon.Contracts
{
    public class Application
    {
        public string Name { get; set; }
    }
}
