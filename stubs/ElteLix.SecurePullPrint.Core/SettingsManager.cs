// Stand-in for ElteLix.SecurePullPrint.Core.SettingsManager (maker's library, not in the repository): keeps the
// settings the cloud connector hands over in memory.
namespace ElteLix.SecurePullPrint.Core
{
    public class SettingsManager : ISettingsManager
    {
        public ServiceSettings Settings { get; private set; }

        public ServiceSettings LastKnownGood { get; private set; } = new ServiceSettings();

        /// <summary>Takes new settings from the cloud; settings without a secure release part are refused.</summary>
        public bool Apply(ServiceSettings settings)
        {
            if (settings?.SecureReleaseSettings == null)
            {
                Logger.LogError("[SettingsManager.Apply] Settings without SecureReleaseSettings ignored.");
                return false;
            }
            Settings = settings;
            LastKnownGood = settings;
            return true;
        }
    }
}
