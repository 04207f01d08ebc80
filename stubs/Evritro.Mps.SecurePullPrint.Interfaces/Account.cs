// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.Account (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>A billing account a user can charge jobs to.</summary>
    [DataContract]
    public class Account
    {
    }
}
