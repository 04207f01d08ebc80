// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.Contents (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>What a held job contains, as shown in the local job list.</summary>
    [DataContract]
    public class Contents
    {
    }
}
