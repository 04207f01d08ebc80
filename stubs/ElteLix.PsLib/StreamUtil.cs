// Stand-in for PsLib's StreamUtil.
using System.IO;

namespace ElteLix.PsLib
{
    public static class StreamUtil
    {
        /// <summary>The stream's text (UTF-8); the stream is closed.</summary>
        public static string StreamToString(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
