// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.IUser (maker's library, not in the repository).
namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>A Windows account, named by account name and domain.</summary>
    public interface IUser
    {
        string Name { get; }
        string Domain { get; }
    }
}
