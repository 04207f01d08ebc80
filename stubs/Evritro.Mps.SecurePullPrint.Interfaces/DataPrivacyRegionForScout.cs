// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DataPrivacyRegionForScout (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>A data privacy region the user may pick, by id and display name.</summary>
    [DataContract]
    public class DataPrivacyRegionForScout
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
