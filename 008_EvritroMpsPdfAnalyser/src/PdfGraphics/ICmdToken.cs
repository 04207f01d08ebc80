/*
 * Graphics command tokens report their kind through CmdTokenType, and Error is that enum's default
 * value.
 */
namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public enum CmdTokenType
    {
        Error,
        Opcode,
        String,
        Name,
        Number,
        Array,
        Dictionary,
        InlineImageData,
    }

    public interface ICmdToken
    {
        CmdTokenType Type { get; }
    }
}
