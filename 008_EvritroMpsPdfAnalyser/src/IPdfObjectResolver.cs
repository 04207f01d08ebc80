/*
 * Turns an object reference into the indirect object it refers to.
 */
namespace Evritro.Mps.PdfAnalyser
{
    public interface IPdfObjectResolver
    {
        PdfIndirectObject Resolve(PdfObjectReference objRef);
    }
}
