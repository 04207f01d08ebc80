// Stand-in for PsLib's network address extensions.
using System.Net;
using System.Net.Sockets;

namespace ElteLix.PsLib
{
    public static class NetworkAddressExtensions
    {
        /// <summary>True for a dotted IPv4 address of four parts, e.g. "192.0.2.7".</summary>
        public static bool IsValidIpV4(this string text) =>
            text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out var address) && address.AddressFamily == AddressFamily.InterNetwork;
    }
}
