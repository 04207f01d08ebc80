// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DelegatePrintUser (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>A user a job may be delegated to.</summary>
    [DataContract]
    public class DelegatePrintUser
    {
    }
}
