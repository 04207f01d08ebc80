// Stand-in for ElteLix.SecurePullPrint.Core.Settings (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>Process-wide settings of the secure pull print service; the host sets them at start.</summary>
    public static class Settings
    {
        public const string DefaultFendeNorerName = "Evritro Secure Printer";

        /// <summary>Name of the secure pull-print queue.</summary>
        public static string FendeNorerName { get; set; } = DefaultFendeNorerName;
    }
}
