/*
 * A PDF element that also exposes a long Offset value.
 */
namespace Evritro.Mps.PdfAnalyser
{
    public interface IPdfAddressable : IPdfElement
    {
        long Offset { get; }
    }
}
