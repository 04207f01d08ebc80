// Stand-in for the maker's Beacon job contracts: the printer a job went to.
namespace Beacon.Contracts
{
    public class Printer
    {
        public string Name { get; set; }
        public Machine Machine { get; set; }
        public string DriverName { get; set; }
        public Destination Destination { get; set; }
    }
}
