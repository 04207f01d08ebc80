using System;

[AttributeUsage(AttributeTargets.Assembly)]
internal abstract class AssemblyAttribute : Attribute
{
    protected AssemblyAttribute()
      : this(string.Empty)
    {
    }

    protected AssemblyAttribute(String value)
    {
        this.Value = value;
    }

    public String Value { get; private set; }
}
