// Stand-in for the maker's Beacon job contracts: page and sheet counts of a job (all copies).
namespace Beacon.Contracts
{
    public class Counts
    {
        public int? Copies { get; set; }
        public int? Pages { get; set; }
        public int? PagesBW { get; set; }
        public int? PagesColor { get; set; }
        public int? Sheets { get; set; }
    }
}
