using System.Text;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public class NameToken : ICmdToken
    {
        public NameToken(byte[] bytes)
        {
            Name = Encoding.ASCII.GetString(bytes);
        }

        public CmdTokenType Type => CmdTokenType.Name;

        /// <summary>
        /// The name with its leading solidus, e.g. "/DeviceRGB".
        /// </summary>
        public string Name { get; }

        public override string ToString() => Name;
    }
}
