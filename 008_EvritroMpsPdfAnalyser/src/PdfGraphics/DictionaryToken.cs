using System.Collections.Generic;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    /// <summary>
    /// A dictionary operand, e.g. the properties of BDC; its keys and values alternate in <see cref="Objects"/>.
    /// </summary>
    public class DictionaryToken : ICmdToken
    {
        public DictionaryToken(List<ICmdToken> objects)
        {
            Objects = objects;
        }

        public CmdTokenType Type => CmdTokenType.Dictionary;

        public IReadOnlyList<ICmdToken> Objects { get; }
    }
}
