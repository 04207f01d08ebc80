// Stand-in for PsLib's stream extensions.
using System.IO;
using System.Text;

namespace ElteLix.PsLib
{
    public static class StreamExtensions
    {
        static readonly Encoding TextEncoding = new UTF8Encoding(false);

        /// <summary>Writes the text to the stream as UTF-8 (no byte order mark).</summary>
        public static void WriteToBufferUsingEncoding(this FileStream stream, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var bytes = TextEncoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
