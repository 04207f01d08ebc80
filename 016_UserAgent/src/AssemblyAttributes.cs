/*
 * Defines a family of assembly-level attributes that each carry one string, fixed when the
 * attribute is constructed and read back through Value. An abstract base holds the string behind a
 * private setter. Each sealed subclass only forwards its single constructor argument to that base,
 * so the subclasses differ only in type, and a value is told apart from the others solely by which
 * attribute type carries it.
 */
using System;

#region Assembly Attribute

/// <summary>
/// AttributeUsage limits the base and every subclass to assembly targets; AllowMultiple keeps its
/// default of false, so each attribute type can appear at most once per assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
abstract class AssemblyAttribute : Attribute
{
    /// <summary>
    /// Chains to the string constructor so that Value is string.Empty rather than null when no
    /// argument is given.
    /// </summary>
    protected AssemblyAttribute() : this(string.Empty) { }
    protected AssemblyAttribute(string value)
    {
        this.Value = value;
    }
    /// <summary>
    /// Only the constructor assigns this, so Value stays fixed for the attribute's lifetime.
    /// </summary>
    public string Value { get; private set; }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyCompanyFolderAttribute : AssemblyAttribute
{
    public AssemblyCompanyFolderAttribute(string companyFolder) : base(companyFolder) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyCompanyShortcutFolderAttribute : AssemblyAttribute
{
    public AssemblyCompanyShortcutFolderAttribute(string companyShortcutFolder) : base(companyShortcutFolder) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyProductBrandAttribute : AssemblyAttribute
{
    public AssemblyProductBrandAttribute(string productBrand) : base(productBrand) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyProductFolderAttribute : AssemblyAttribute
{
    public AssemblyProductFolderAttribute(string productFolder) : base(productFolder) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyProductShortAttribute : AssemblyAttribute
{
    public AssemblyProductShortAttribute(string productShort) : base(productShort) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyUniprintProductAttribute : AssemblyAttribute
{
    public AssemblyUniprintProductAttribute(string uniprintProduct) : base(uniprintProduct) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyUniprintProductFolderAttribute : AssemblyAttribute
{
    public AssemblyUniprintProductFolderAttribute(string uniprintProductFolder) : base(uniprintProductFolder) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyUniprintProductShortAttribute : AssemblyAttribute
{
    public AssemblyUniprintProductShortAttribute(string uniprintProductShort) : base(uniprintProductShort) { }
}

[AttributeUsage(AttributeTargets.Assembly)]
sealed class AssemblyPoweredByLabelAttribute : AssemblyAttribute
{
    public AssemblyPoweredByLabelAttribute(string poweredByLabel) : base(poweredByLabel) { }
}
#endregion
