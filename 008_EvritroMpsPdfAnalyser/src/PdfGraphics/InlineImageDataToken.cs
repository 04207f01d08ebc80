using System.Collections.Generic;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    /// <summary>
    /// The data between the ID and EI operators of an inline image.
    /// </summary>
    public class InlineImageDataToken : ICmdToken
    {
        public InlineImageDataToken(List<byte> data)
        {
            Data = data.ToArray();
        }

        public CmdTokenType Type => CmdTokenType.InlineImageData;

        public byte[] Data { get; }
    }
}
