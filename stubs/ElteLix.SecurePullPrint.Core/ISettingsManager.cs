// Stand-in for ElteLix.SecurePullPrint.Core.ISettingsManager (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// Current settings (null until the cloud has sent some) and the last settings known to be good, which
    /// always has a value.
    /// </summary>
    public interface ISettingsManager
    {
        ServiceSettings Settings { get; }
        ServiceSettings LastKnownGood { get; }
    }
}
