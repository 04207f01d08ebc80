// Stand-in for ElteLix.SecurePullPrint.Core.CoreConfiguration (maker's library, not in the repository).
using System;
using System.IO;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// Data folders of the secure pull print components. Defaults follow the installed layout
    /// (%ProgramData%\ElteLix\&lt;component&gt;); the host may point them elsewhere, e.g. from the registry.
    /// </summary>
    public static class CoreConfiguration
    {
        private static readonly string ComponentsBaseFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElteLix");

        public static string SpoolerServiceAppDataFolder { get; set; } = Path.Combine(ComponentsBaseFolder, "SpoolerService");

        public static string PrintScoutAppDataFolder { get; set; } = Path.Combine(ComponentsBaseFolder, "PrintScout");
    }
}
