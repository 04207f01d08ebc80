// Stand-in for ElteLix.SecurePullPrint.Core.SecurePullPrintIdentity (maker's library, not in the repository).
using System;
using System.IO;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// The identity this machine got when it was registered with the cloud, kept in one file under the temp
    /// folder. Nothing here registers a machine: without a registration the ids stay empty.
    /// </summary>
    public class SecurePullPrintIdentity : ISecurePullPrintIdentity
    {
        private static readonly Lazy<SecurePullPrintIdentity> _current = new Lazy<SecurePullPrintIdentity>(Load);

        public static string FilePath { get; set; } = Path.Combine(Path.GetTempPath(), "SecurePullPrintIdentity.json");

        public static SecurePullPrintIdentity Current => _current.Value;

        public Guid CustomerId { get; set; }

        private static SecurePullPrintIdentity Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    return JsonConvert.DeserializeObject<SecurePullPrintIdentity>(File.ReadAllText(FilePath)) ?? new SecurePullPrintIdentity();
                }
            }
            catch (Exception x)
            {
                Logger.LogError(x, $"[SecurePullPrintIdentity.Load] Cannot read '{FilePath}'.");
            }

            Logger.Log("[SecurePullPrintIdentity.Load] This machine is not registered.");
            return new SecurePullPrintIdentity();
        }
    }
}
