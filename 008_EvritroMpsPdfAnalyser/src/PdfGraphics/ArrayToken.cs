using System.Collections.Generic;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public class ArrayToken : ICmdToken
    {
        public ArrayToken(List<ICmdToken> objects)
        {
            Objects = objects;
        }

        public CmdTokenType Type => CmdTokenType.Array;

        public IReadOnlyList<ICmdToken> Objects { get; }
    }
}
