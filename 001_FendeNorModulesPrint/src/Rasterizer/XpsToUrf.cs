/*
 * Rasterizes every page of an XPS document at 300 DPI and writes the pages to a URF file next to
 * the input, with the same name and a .urf extension, replacing any existing file. The header with
 * the page count is written first. Each page is then rendered into a Pbgra32 bitmap, wrapped in a
 * BmpProvider and written in either the luminance or the sRGB color space, depending on the
 * monochrome flag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using ElteLix.Urf;

namespace FendeNor.Modules.Print.Rasterizer
{
    class XpsToUrf
    {
        public const int TargetDpi = 300;

        /// <summary>
        /// Converts an xps file to a urf file.
        /// </summary>
        /// <param name="xpsFile">The input file.</param>
        /// <param name="monochrome">Specified if the resulting urf file should be monochrome.</param>
        /// <returns>The path of the resulting urf file.</returns>
        public static string Convert(string xpsFile, bool monochrome)
        {
            var urfFile = Path.Combine(Path.GetDirectoryName(xpsFile),
                Path.GetFileNameWithoutExtension(xpsFile) + ".urf");
            using (var doc = new XpsDocument(xpsFile, FileAccess.Read))
            using (var outputStream = new FileStream(urfFile, FileMode.Create, FileAccess.Write))
            {
                var colorSpace = (monochrome ? UrfColorSpace.Luminance : UrfColorSpace.sRGB);

                var paginator = doc.GetFixedDocumentSequence().DocumentPaginator;
                UrfStreamWriter.WriteUrfFileHeader(outputStream, paginator.PageCount);
                for (var pageNumber = 0; pageNumber < paginator.PageCount; pageNumber++)
                {
                    var page = paginator.GetPage(pageNumber);
                    var pageSize = page.Size;
                    // WPF page sizes are in 1/96-inch units, so an 816 x 1056 page (8.5 x 11
                    // inches) becomes 2550 x 3300 pixels.
                    var pixelWidth = (int)Math.Round(pageSize.Width * TargetDpi / 96);
                    var pixelHeight = (int)Math.Round(pageSize.Height * TargetDpi / 96);
                    // Pbgra32 is 32 bits per pixel, which is the only format BmpProvider accepts.
                    var renderTarget = new RenderTargetBitmap(
                        pixelWidth, pixelHeight,
                        TargetDpi, TargetDpi,
                        PixelFormats.Pbgra32
                    );
                    renderTarget.Render(page.Visual);
                    var bmp = new BmpProvider(renderTarget);
                    UrfStreamWriter.WriteUrfPage(outputStream, bmp, colorSpace, TargetDpi);
                }
            }
            return urfFile;
        }
    }
}
