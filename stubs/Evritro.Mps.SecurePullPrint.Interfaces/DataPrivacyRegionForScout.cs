// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DataPrivacyRegionForScout (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>A data privacy region the user may pick.</summary>
    [DataContract]
    public class DataPrivacyRegionForScout
    {
    }
}
