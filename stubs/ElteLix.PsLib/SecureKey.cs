// Stand-in for PsLibNetStd's SecureKey: the secure pull print identity of a site.
namespace ElteLix.PsLibNetStd
{
    public class SecureKey
    {
        public string SiteId { get; set; }
        public string RsaKey { get; set; }
        public string SiteKey { get; set; }
        public string SitePassword { get; set; }

        public override string ToString() => $"Site {SiteId}, site key {(string.IsNullOrEmpty(SiteKey) ? "none" : "set")}";
    }
}
