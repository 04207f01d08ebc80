// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DelegatePrint (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>Delegation data of a job: who owns a job that was delegated to the current user.</summary>
    [DataContract]
    public class DelegatePrint
    {
        [DataMember]
        public string OwnerDisplayName { get; set; }
    }
}
