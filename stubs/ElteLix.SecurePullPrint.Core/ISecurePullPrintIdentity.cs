// Stand-in for ElteLix.SecurePullPrint.Core.ISecurePullPrintIdentity (maker's library, not in the repository).
using System;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>Identity of this registered installation.</summary>
    public interface ISecurePullPrintIdentity
    {
        Guid CustomerId { get; }
    }
}
