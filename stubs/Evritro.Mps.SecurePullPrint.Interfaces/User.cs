// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.User (maker's library, not in the repository).
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>A Windows account; IsLocal tells a machine account from a domain account.</summary>
    [DataContract]
    public class User : IUser
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public bool IsLocal { get; set; }

        public override string ToString() => $"{Domain}\\{Name}";
    }
}
