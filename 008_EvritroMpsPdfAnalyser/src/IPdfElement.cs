namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Marks every element read from a PDF file: objects, header, comments, xref tables and trailers.
    /// </summary>
    public interface IPdfElement
    {
    }
}
