// Stand-in for PsLib's SiteConfiguration: the site as the agent reports it to the MPS backend.
namespace ElteLix.PsLib
{
    public class SiteConfiguration
    {
        public string CustomerKey { get; set; }
        public string CustomerId { get; set; }
        public string SiteId { get; set; }
        public string SiteKey { get; set; }
        public string CustomerName { get; set; }
    }
}
