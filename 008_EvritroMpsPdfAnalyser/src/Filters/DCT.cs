/*
 * Decodes DCT-compressed (JPEG) image data through System.Drawing and returns raw 24-bit pixels,
 * three bytes per pixel in R, G, B order, row after row with no padding between rows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class DCT : IFilter
    {
        public static readonly IFilter Instance = new DCT();

        public MemoryStream Decode(Stream stream)
        {
            using (var img = System.Drawing.Image.FromStream(stream) as Bitmap ?? throw new NotSupportedException("/DCTDecode failed to decode to bitmap."))
            {
                // Locking as Format24bppRgb gives a fixed three-byte pixel layout whatever the
                // image's own pixel format is; GDI+ stores these pixels in B, G, R byte order.
                var bitmapData = img.LockBits(new Rectangle(Point.Empty, img.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    var width = img.Width * 3;

                    var bytes = new byte[width * img.Height];
                    Logger.Log($"[DCT.Decode] w:{img.Width} h:{img.Height} stride:{bitmapData.Stride} format:{img.PixelFormat}");

                    if (bitmapData.Stride != width)
                    {
                        // It seems that bitmap stride is always a multiple of 4 bytes.
                        Logger.Log($"[DCT.Decode] Force 4-byte-aligned stride '{bitmapData.Stride}' to compact line length '{width}'");
                    }

                    for (var line = 0; line < img.Height; line++)
                    {
                        // Rows are copied one by one because Stride can exceed the packed row
                        // width; for a 5-pixel-wide image the packed row is 15 bytes while Stride
                        // may be 16.
                        Marshal.Copy(bitmapData.Scan0 + bitmapData.Stride * line, bytes, width * line, width);
                    }

                    // Swaps the first and third byte of every pixel to turn B, G, R into R, G, B.
                    for (var i = 0; i + 2 < bytes.Length; i += 3)
                    {
                        var blue = bytes[i];
                        bytes[i] = bytes[i + 2];
                        bytes[i + 2] = blue;
                    }

                    return new MemoryStream(bytes, 0, bytes.Length, false, true);
                }
                finally
                {
                    img.UnlockBits(bitmapData);
                }
            }
        }
    }
}
