/*
 * Undoes the PNG row predictors that PDF applies before compression, given the predictor number,
 * the samples per row (columns) and the bytes per pixel (colors). Predictor 0 or 1, or zero
 * columns, passes the data through. Predictors 10 to 15 decode row by row, each row being a tag
 * byte that picks the filter plus columns*colors data bytes, with each sample taken as one byte.
 * The decoded rows are joined without their tag bytes.
 */
using System;
using System.IO;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class Predictor : IFilter
    {
        private readonly int predictor;
        private readonly int columns;
        private readonly int colors;

        public Predictor(int predictor, int columns, int colors)
        {
            this.predictor = predictor;
            this.columns = columns;
            this.colors = colors;
        }

        public MemoryStream Decode(Stream stream)
        {
            // A MemoryStream input is returned as the same object, untouched; any other stream is
            // copied into a new one.
            if (predictor == 0 || predictor == 1 || columns == 0)
            {
                if (stream is MemoryStream ms)
                {
                    return ms;
                }

                var buffer = new MemoryStream();
                stream.CopyTo(buffer);

                return new MemoryStream(buffer.GetBuffer(), 0, (int)buffer.Length, false, true);
            }

            if (predictor < 10 || predictor > 15)
            {
                // http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdf_reference_1-7.pdf
                // section A.2 Predictor - "the filters also accept a parameter dictionary
                // analogous to the optional filter parameters except that in this case the
                // keys constitute the predictor portion of a PNG tag. Since the predictor
                // parameter selects the filter algorithm used, its value should be in the
                // range 10 to 15, inclusive, corresponding to the filter codes 0 to 4."
                throw new InvalidOperationException($"Predictor.Decode - Not supported predictor '{predictor}'.");
            }

            // PNG filters
            // http://www.libpng.org/pub/png/spec/1.2/PNG-Filters.html

            if (columns < 1 || colors < 1)
            {
                throw new InvalidOperationException($"Predictor.Decode - Invalid columns '{columns}' or colors '{colors}'.");
            }

            // Reads stream.Length, so the input must report its length. For example, columns 3 and
            // colors 1 give 4-byte rows, and a 10-byte stream yields 2 rows with the last 2 bytes
            // ignored.
            var rowLength = (long)columns * colors + 1;
            // Less than one whole row of input, or a row too long for an int, gives an empty
            // result.
            if (rowLength > stream.Length || rowLength > int.MaxValue)
            {
                return new MemoryStream(new byte[0], 0, 0, false, true);
            }

            var rowSize = (int)rowLength;
            var length = (int)(stream.Length / rowSize);
            var sequence = new byte[(long)length * (rowSize - 1)];
            // prevLine holds the decoded bytes of the last pixel in the current row (the left
            // neighbour, cycled by j % colors). currLine still holds the previous row (the upper
            // neighbour) until it is overwritten, and it is all zero for the first row.
            var prevLine = new byte[colors];
            var currLine = new byte[rowSize - 1];
            var line = new byte[rowSize];

            for (var i = 0; i < length; ++i)
            {
                stream.ReadAllBytes(line);

                switch (line[0])
                {
                    case 0: //None
                        for (var j = 0; j < currLine.Length; j++)
                        {
                            currLine[j] = line[j + 1];
                        }
                        break;

                    // Adds the left neighbour, which is 0 for the first pixel; with colors 1, data
                    // 10, 5, 3 decodes to 10, 15, 18.
                    case 1: //Sub
                        Array.Clear(prevLine, 0, prevLine.Length);
                        for (var j = 0; j < currLine.Length; j++)
                        {
                            var index = j % prevLine.Length;
                            currLine[j] = prevLine[index] = (byte)((line[j + 1] + prevLine[index]) & 0xff);
                        }
                        break;

                    case 2: //Up
                        for (var j = 0; j < currLine.Length; j++)
                        {
                            currLine[j] = (byte)((line[j + 1] + currLine[j]) & 0xff);
                        }
                        break;

                    // Adds the floor of the mean of the left and upper neighbours, read before
                    // currLine[j] is overwritten.
                    case 3: //Average
                        Array.Clear(prevLine, 0, prevLine.Length);
                        for (var j = 0; j < currLine.Length; j++)
                        {
                            var index = j % prevLine.Length;
                            currLine[j] = prevLine[index] = (byte)((line[j + 1] + ((prevLine[index] + currLine[j]) / 2)) & 0xff);
                        }
                        break;

                    case 4: //Paeth
                        Array.Clear(prevLine, 0, prevLine.Length);
                        // A copy of the previous row is needed because the upper-left byte at j -
                        // colors has already been overwritten in currLine.
                        var upper = (byte[])currLine.Clone();
                        for (var j = 0; j < currLine.Length; j++)
                        {
                            var index = j % prevLine.Length;
                            int a = prevLine[index], b = upper[j], c = (j < colors) ? 0 : upper[j - colors];
                            var value = Paeth(a, b, c);
                            currLine[j] = prevLine[index] = (byte)((line[j + 1] + value) & 0xff);
                        }
                        break;

                    default:
                        throw new InvalidOperationException($"Predictor.Decode - Not implemented predictor PNG-{line[0]}.");
                }

                currLine.CopyTo(sequence, i * currLine.Length);
            }

            return new MemoryStream(sequence, 0, sequence.Length, false, true);
        }

        /// <summary>
        /// Chooses, among left a, upper b and upper-left c, the one nearest to a + b - c,
        /// preferring a and then b on ties; for a 10, b 20 and c 15, p is 15 and c wins with
        /// distance 0.
        /// </summary>
        private static int Paeth(int a, int b, int c)
        {
            var p = a + b - c;
            var pa = Math.Abs(p - a);
            var pb = Math.Abs(p - b);
            var pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
                return a;
            else if (pb <= pc)
                return b;
            return c;
        }
    }
}
