using System;

#region AssemblyAttribute

/// <summary>
/// Represents the abstract base class for assembly attributes.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal abstract class AssemblyAttribute : Attribute
{
    #region Protected

    /// <summary>
    /// Creates an instance of the AssemblyAttribute class.
    /// </summary>
    protected AssemblyAttribute()
        : this(string.Empty)
    { }

    /// <summary>
    /// Creates an instance of the AssemblyAttribute class with a string value.
    /// </summary>
    protected AssemblyAttribute(string value)
    {
        // Derived attributes only pass their string through, so Value is the single place every
        // assembly attribute stores its setting; the parameterless base constructor stores an
        // empty string, never null.
        this.Value = value;
    }

    #endregion
    #region Public

    /// <summary>
    /// Gets the string value for the assembly attribute.
    /// </summary>
    public string Value { get; private set; }

    #endregion
}

#endregion

#region AssemblyCompanyFolderAttribute

/// <summary>
/// Represents the head folder name for all shortcut and registry names.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyCompanyFolderAttribute : AssemblyAttribute
{
    /// <summary>
    /// The folder name is kept exactly as given, with no trimming or validation, and read back
    /// through Value.
    /// </summary>
    public AssemblyCompanyFolderAttribute(string companyFolder)
        : base(companyFolder)
    { }
}

#endregion

#region AssemblyCompanyShortcutFolderAttribute

/// <summary>
/// Represents the name of the company folder within the start menu in which to place application shortcuts.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyCompanyShortcutFolderAttribute : AssemblyAttribute
{
    /// <summary>
    /// The folder name is stored unchanged in Value; nothing here checks that it is a valid start
    /// menu folder name.
    /// </summary>
    public AssemblyCompanyShortcutFolderAttribute(string companyShortcutFolder)
        : base(companyShortcutFolder)
    { }
}

#endregion

#region AssemblyProductBrandAttribute

/// <summary>
/// Represents the brand name of the product.
/// </summary>
/// <remarks>The value is used for logging, tracing, and setting the product's shortcut and registry names.</remarks>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyProductBrandAttribute : AssemblyAttribute
{
    /// <summary>
    /// The brand is stored unchanged in Value, so logging, tracing and naming all see the same text
    /// as given.
    /// </summary>
    public AssemblyProductBrandAttribute(string productBrand)
        : base(productBrand)
    { }
}

#endregion

#region AssemblyProductFolderAttribute

/// <summary>
/// Represents the folder name within the program files folder in which to place application files.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyProductFolderAttribute : AssemblyAttribute
{
    /// <summary>
    /// The folder name is stored unchanged in Value; path checks, if any, are left to whoever reads
    /// it.
    /// </summary>
    public AssemblyProductFolderAttribute(string productFolder)
        : base(productFolder)
    { }
}

#endregion

#region AssemblyProductShortAttribute

/// <summary>
/// Represents the short name of the product.
/// </summary>
/// <remarks>The value is used for setting the product's shortcut and registry names.</remarks>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyProductShortAttribute : AssemblyAttribute
{
    /// <summary>
    /// The short name is stored unchanged in Value for building shortcut and registry names.
    /// </summary>
    public AssemblyProductShortAttribute(string productShort)
        : base(productShort)
    { }
}

#endregion

#region AssemblyUniprintProductAttribute

/// <summary>
/// Represents the product name that builds upon Uniprint.
/// </summary>
/// <remarks>The value is used for setting the product's shortcuts and registry names.</remarks>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyUniprintProductAttribute : AssemblyAttribute
{
    /// <summary>
    /// The product name is stored unchanged in Value.
    /// </summary>
    public AssemblyUniprintProductAttribute(string uniprintProduct)
        : base(uniprintProduct)
    { }
}

#endregion

#region AssemblyUniprintProductFolderAttribute

/// <summary>
/// Represents the Folder name for Uniprint features.
/// </summary>
/// <remarks>The value is used in several places that depend on setting the Uniprint Folder name, such as paths and registry value names.</remarks>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyUniprintProductFolderAttribute : AssemblyAttribute
{
    /// <summary>
    /// The folder name is stored unchanged in Value for the paths and registry value names built
    /// from it.
    /// </summary>
    public AssemblyUniprintProductFolderAttribute(string uniprintProductFolder)
        : base(uniprintProductFolder)
    { }
}

#endregion

#region AssemblyUniprintProductShortAttribute

/// <summary>
/// Represents the brief, but uppercased, name for the Uniprint features.
/// </summary>
/// <remarks>The value is used in several places that depend on setting the uniprint name, such as paths and registry value names.</remarks>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyUniprintProductShortAttribute : AssemblyAttribute
{
    /// <summary>
    /// The value is stored as given; upper-casing is expected of the caller, since nothing here
    /// converts it.
    /// </summary>
    public AssemblyUniprintProductShortAttribute(string uniprintProductShort)
        : base(uniprintProductShort)
    { }
}

#endregion

#region AssemblyPoweredByLabelAttribute

/// <summary>
/// Represents the label that shows powered by logo.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyPoweredByLabelAttribute : AssemblyAttribute
{
    /// <summary>
    /// The label text is stored unchanged in Value.
    /// </summary>
    public AssemblyPoweredByLabelAttribute(string poweredByLabel)
        : base(poweredByLabel)
    { }
}

#endregion
