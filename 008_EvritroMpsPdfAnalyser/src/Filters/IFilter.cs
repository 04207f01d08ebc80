using System.IO;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public interface IFilter
    {
        /// <summary>
        /// Decode the content of the stream.
        /// The stream begin at the position of the first byte of the encoded data,
        /// and ends at the end of the encoded data.
        ///
        /// The stream position will be updated to point to the end of the encoded data,
        /// even if a failure occurs.
        /// </summary>
        MemoryStream Decode(Stream stream);
    }
}
