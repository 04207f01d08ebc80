/*
 * A module-level attribute, allowed once per module, that records one ref-safety rules version
 * number.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute {
    public readonly int Version;

    public RefSafetyRulesAttribute(int version)
    {
        Version = version;
    }
}
