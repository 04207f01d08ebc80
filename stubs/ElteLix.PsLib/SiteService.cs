// Stand-in for PsLib's SiteService: a site report to the MPS backend.
namespace ElteLix.PsLib
{
    public class SiteService
    {
        public SiteConfiguration SiteConfiguration { get; set; }
        public RequiredAgentConfig RequiredAgentConfig { get; set; }
    }
}
