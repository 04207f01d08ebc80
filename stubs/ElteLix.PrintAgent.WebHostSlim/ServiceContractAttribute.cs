// Stand-in for the slim host's ServiceContractAttribute: marks an interface whose [WebInvoke] methods the host serves.
using System;

namespace ElteLix.PrintAgent.WebHostSlim
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceContractAttribute : Attribute
    {
    }
}
