// Stand-in for ElteLix.SecurePullPrint.Core.IFeatureFlagsProvider (maker's library, not in the repository).
namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>Feature switches the cloud sends for this customer.</summary>
    public interface IFeatureFlagsProvider
    {
        bool SecurePullPrintEnabled { get; }
        bool DirectPrintEnabled { get; }
        bool PolicyPrintEnabled { get; }
        bool WfhModeEnabled { get; }
        bool BlueprintServerlessMode { get; }
    }
}
