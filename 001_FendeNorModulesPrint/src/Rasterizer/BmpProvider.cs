/*
 * Gives row-by-row access to a 32-bit-per-pixel bitmap. Rows are copied in bands into one reused
 * int buffer instead of copying the whole image. GetScanLine copies a new band starting at the
 * requested row whenever that row falls outside the current band, so reading rows from top to
 * bottom copies each band once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows;
using ElteLix.Urf;

namespace FendeNor.Modules.Print.Rasterizer
{
    class BmpProvider : IBmpProvider
    {
        private readonly BitmapSource _bitmap;
        private readonly int[] _buffer;
        private readonly int _strideInBytes;
        private readonly int _strideInPixels;
        /// <summary>
        /// Both start at zero, an empty band, so the first GetScanLine call always copies.
        /// </summary>
        private int _bufferScanLineTop;
        private int _bufferScanLineEnd;

        public BmpProvider(BitmapSource bitmap)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            if (bitmap.Format.BitsPerPixel != 32) throw new NotSupportedException($"Only 32 bpp format supported.");
        
            _bitmap = bitmap;
            // Rows are padded to a multiple of 8 bytes. For a width of 3, 96 bits plus 63 is 159,
            // divided by 64 is 2, times 8 is 16 bytes, which is 4 pixels.
            _strideInBytes = ((_bitmap.PixelWidth * 32) + 63) / 64 * 8; // 32 bits per pixel, round up to nearest multiple of 8 bytes)
            _strideInPixels = _strideInBytes / (32 / 8); // Assuming 32 bits per pixel
            // This holds at most 4 Mi ints, rounded down to whole rows, or the whole image if that
            // is smaller. With a stride of 2500 pixels, that is 1677 rows, or 4192500 ints.
            _buffer = new int[Math.Min(4 * 1024 * 1024 / _strideInPixels * _strideInPixels, _strideInPixels * _bitmap.PixelHeight)];
        }

        public int Width => _bitmap.PixelWidth;
        public int Height => _bitmap.PixelHeight;
        public int Dpi => (int)_bitmap.DpiX;

        public void Dispose()
        {
        }

        public IEnumerable<int> GetScanLine(int y, int[] buffer = null)
        {
            if (y < 0 || y >= Height) throw new ArgumentOutOfRangeException(nameof(y));
            if (y < _bufferScanLineTop || y >= _bufferScanLineEnd)
            {
                _bufferScanLineTop = y;
                _bufferScanLineEnd = Math.Min(_bufferScanLineTop + _buffer.Length / _strideInPixels, Height);
                _bitmap.CopyPixels(new Int32Rect(0, _bufferScanLineTop, Width, _bufferScanLineEnd - _bufferScanLineTop), _buffer, _strideInBytes, 0);
            }
            // The segment views the shared buffer, and its Width excludes padding pixels. A later
            // call that copies a new band overwrites it, so callers must use each row before
            // requesting one outside the band.
            return new ArraySegment<int>(_buffer, (y - _bufferScanLineTop) * _strideInPixels, Width);
        }
    }
}
