namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Represent the various type of objects that a pdf value can have.
    /// </summary>
    public enum PdfObjectType
    {
        /// <summary>
        /// UnKnown is the default value of the enum.
        /// </summary>
        UnKnown,
        Boolean,
        Numeric,
        String,
        Name,
        Array,
        Dictionary,
        Stream,
        Null,
        ObjectReference
    }
}
