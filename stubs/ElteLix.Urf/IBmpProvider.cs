// Stand-in for the maker's URF writer: a page bitmap read one scan line at a time.
using System;
using System.Collections.Generic;

namespace ElteLix.Urf
{
    public interface IBmpProvider : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int Dpi { get; }

        /// <summary>The pixels of line y as 32-bit premultiplied BGRA (0xAARRGGBB).</summary>
        IEnumerable<int> GetScanLine(int y, int[] buffer = null);
    }
}
