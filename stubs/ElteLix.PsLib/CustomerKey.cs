// Stand-in for PsLib's CustomerKey: a site's registration keys (from the customer key file).
namespace ElteLix.PsLib
{
    public class CustomerKey
    {
        public string CustomerId { get; set; }
        public string SiteId { get; set; }
        public string EncryptionPassword { get; set; }

        /// <summary>Identifies the keys without the password.</summary>
        public override string ToString() => $"Customer {CustomerId}, site {SiteId}, password {(string.IsNullOrEmpty(EncryptionPassword) ? "none" : "set")}";
    }
}
