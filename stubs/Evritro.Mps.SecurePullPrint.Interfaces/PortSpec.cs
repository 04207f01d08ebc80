// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.PortSpec (maker's library, not in the repository).
namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>
    /// Where a print queue sends its jobs: either the name of an existing port or a network address for a new TCP/IP port.
    /// </summary>
    public class PortSpec
    {
        public PortSpec(string value, bool isPortName)
        {
            Value = value;
            IsPortName = isPortName;
        }

        public string Value { get; }

        public bool IsPortName { get; }

        public string PortName => IsPortName ? Value : null;

        public string NetworkAddress => IsPortName ? null : Value;

        public override string ToString() => (IsPortName ? "port " : "address ") + Value;
    }
}
