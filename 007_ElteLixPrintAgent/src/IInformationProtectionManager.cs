using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;

namespace ElteLix.PrintAgent
{
    /// <summary>
    /// Resolves information protection settings, either by region code or for a particular user.
    /// </summary>
    public interface IInformationProtectionManager
    {
        InformationProtection GetInformationProtection(string regionCode);
        /// <summary>
        /// When mayTriggerUserLogin is false, resolution must not start an interactive login.
        /// </summary>
        InformationProtection ResolveInformationProtection(User user, bool mayTriggerUserLogin);
        /// <summary>
        /// Fetches the user's policy for the device again (policy aging).
        /// </summary>
        void RefreshPolicy(string userName, string deviceName);
    }
}
