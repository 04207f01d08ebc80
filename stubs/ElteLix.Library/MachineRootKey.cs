// Stand-in for ElteLix.Library's MachineRootKey: the machine's master key and the keys derived from it.
using System.Collections.Concurrent;

namespace ElteLix.Library
{
    public static class MachineRootKey
    {
        public static byte[] MasterKey { get; set; }

        internal static readonly ConcurrentDictionary<string, byte[]> DerivedKeys = new ConcurrentDictionary<string, byte[]>();

        /// <summary>Forgets every key derived so far, so the next use derives it again.</summary>
        public static void Clear() => DerivedKeys.Clear();
    }
}
