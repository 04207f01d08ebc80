/*
 * Defines assembly-level attributes that each carry one string, all deriving from an abstract base
 * that stores that string in Value. Each sealed subclass only forwards its constructor argument to
 * the base, so reading any of them means finding that attribute type on the assembly and taking
 * its Value.
 */
using System;

/// <summary>
/// AttributeUsage limits the base and each subclass to assemblies, and AllowMultiple stays at its
/// default of false, so each attribute type can be applied at most once per assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal abstract class AssemblyAttribute : Attribute
{
    /// <summary>
    /// The parameterless constructor chains to the string constructor with String.Empty, so Value
    /// is only null when a subclass is given null explicitly.
    /// </summary>
    protected AssemblyAttribute() : this(String.Empty)
    {
    }

    protected AssemblyAttribute(String value)
    {
        Value = value;
    }

    /// <summary>
    /// The setter is private, so Value is fixed once construction ends, and every subclass exposes
    /// its string only through this property.
    /// </summary>
    public String Value { get; private set; }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyCompanyFolderAttribute : AssemblyAttribute
{
    public AssemblyCompanyFolderAttribute(String companyFolder) : base(companyFolder)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyCompanyShortcutFolderAttribute : AssemblyAttribute
{
    public AssemblyCompanyShortcutFolderAttribute(String companyShortcutFolder) : base(companyShortcutFolder)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyProductBrandAttribute : AssemblyAttribute
{
    public AssemblyProductBrandAttribute(String productBrand) : base(productBrand)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyProductFolderAttribute : AssemblyAttribute
{
    public AssemblyProductFolderAttribute(String productFolder) : base(productFolder)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyProductShortAttribute : AssemblyAttribute
{
    public AssemblyProductShortAttribute(String productShort) : base(productShort)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyUniprintProductAttribute : AssemblyAttribute
{
    public AssemblyUniprintProductAttribute(String uniprintProduct) : base(uniprintProduct)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyUniprintProductFolderAttribute : AssemblyAttribute
{
    public AssemblyUniprintProductFolderAttribute(String uniprintProductFolder) : base(uniprintProductFolder)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyUniprintProductShortAttribute : AssemblyAttribute
{
    public AssemblyUniprintProductShortAttribute(String uniprintProductShort) : base(uniprintProductShort)
    {
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyPoweredByLabelAttribute : AssemblyAttribute
{
    public AssemblyPoweredByLabelAttribute(String poweredByLabel) : base(poweredByLabel)
    {
    }
}
