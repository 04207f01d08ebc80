/*
 * Names a page size from its dimensions by matching it against a table of common paper sizes
 * within a few millimetres, and records whether it is portrait. Sizes in PDF points are converted
 * to millimetres first. Both the table entry and the measured size are compared with their shorter
 * and longer sides sorted, so orientation never affects the match. Orientation is kept separately
 * and can be flipped by a page rotation, and a size with no match is named by its inch dimensions.
 */
using System;
using System.Collections.Generic;

namespace Evritro.Mps.PdfAnalyser
{
    public class PaperSize
    {
        /// <summary>
        /// This is the largest difference allowed per side. GetPaperSize compares squared errors
        /// against its square, 9 mm².
        /// </summary>
        private const float Tolerance = 3; // in mm

        public PaperSize(string name, bool isPortrait)
        {
            Name = name;
            IsPortrait = isPortrait;
        }

        public string Name { get; }
        public bool IsPortrait { get; }
        public string Orientation => IsPortrait ? "Portrait" : "Landscape";

        /// <summary>
        /// Returns a new instance. The remainder is made non-negative first, so -90 gives 90 and
        /// -270 gives 270, and both of these flip the orientation. Rotations of 0, 180 or a
        /// non-quarter value such as 45 keep it.
        /// </summary>
        public PaperSize ApplyRotate(int rotate)
        {
            rotate = Math.Abs(rotate%360);
            bool portrait = IsPortrait;
            if (rotate == 90 || rotate == 270)
            {
                portrait = !portrait;
            }
            return new PaperSize(Name, portrait);
        }

        public override string ToString()
        {
            return Name + " " + Orientation;
        }

        #region Size Conversion

        internal static Dimension Inches(double w, double h)
        {
            return new Dimension(InchToMM((float) w), InchToMM((float) h));
        }

        internal static Dimension Millimeters(double w, double h)
        {
            return new Dimension((float) w, (float) h);
        }

        /// <summary>
        /// Example: a 612 x 792 point box becomes 215.9 x 279.4 mm, which matches Letter exactly.
        /// </summary>
        public static PaperSize GetPaperSizeByDTP(float widthDTP, float heightDTP)
        {
            return GetPaperSize(DtpToMM(widthDTP), DtpToMM(heightDTP));
        }

        public static PaperSize GetPaperSize(float widthMM, float heightMM)
        {
            // The test is strict, so a square size is reported as landscape.
            bool portrait = widthMM < heightMM;

            float minMM = Math.Min(widthMM, heightMM);
            float maxMM = Math.Max(widthMM, heightMM);

            // find a proper name       
            string resultName = null;
            float resultError = float.MaxValue;

            foreach (var pair in CommonPaperSizes)
            {
                float w = pair.Value.Width;
                float h = pair.Value.Height;

                float minSize = Math.Min(w, h);
                float maxSize = Math.Max(w, h);

                float delta1 = minMM - minSize;
                float delta2 = maxMM - maxSize;

                float sqErr1 = delta1 * delta1;
                float sqErr2 = delta2 * delta2;

                // A candidate needs both sides within tolerance and a lower total squared error
                // than the best so far, so on equal totals the earlier entry stays. An A4 page of
                // 595 x 842 points becomes about 209.9 x 297.0 mm, giving errors of about 0.01 and
                // 0.002 against A4.
                if (sqErr1 < Tolerance*Tolerance && sqErr2 < Tolerance*Tolerance && sqErr1 + sqErr2 < resultError)
                {
                    resultError = sqErr1 + sqErr2;
                    resultName = pair.Key;
                    // A total below 1 mm² is close enough to stop searching.
                    if (resultError < 1)
                    {
                        break;
                    }
                }
            }

            // An unmatched size keeps its given width and height order, e.g. 100 x 150 mm gives
            // "3.94x5.91in".
            string name = resultName ?? FormatAsInches(widthMM, heightMM);

            return new PaperSize(name, portrait);
        }
        
        private static string FormatAsInches(float w, float h)
        {
            return $"{w/25.4f:0.00}x{h/25.4f:0.00}in";
        }

        /// <summary>
        /// There are 72 points and 25.4 mm in an inch, so 72 points become 25.4 mm.
        /// </summary>
        private static float DtpToMM(float dtp)
        {
            return dtp*(1.0f/72.0f)*25.4f;
        }

        private static float InchToMM(float inch)
        {
            return inch*25.4f;
        }

        /// <summary>
        /// Holds a table entry's sides in millimetres.
        /// </summary>
        internal struct Dimension
        {
            public readonly float Width;
            public readonly float Height;

            public Dimension(float width, float height)
            {
                Width = width;
                Height = height;
            }
        }

        // http://www.printerknowledge.com/support/enus/standard-page-sizes.aspx
        static readonly Dictionary<string, Dimension> CommonPaperSizes = new Dictionary<string, Dimension>
        {
            {"Letter", Inches(8.5, 11)},
            {"Legal", Inches(8.5, 14)},
            {"Tabloid", Inches(11, 17)},
            {"Ledger", Inches(17, 11)},
            {"Statement", Inches(5.5, 8.5)},
            {"Executive", Inches(7.25, 10.5)},
            {"Note", Inches(8.5, 11)},

            // - A-series sizes
            { "A2", Millimeters(420, 594)},
            { "A3", Millimeters(297, 420)},
            { "A4", Millimeters(210, 297)},
            { "A5", Millimeters(148, 210)},
            { "A6", Millimeters(105, 148)},

            // - B-series sizes - JIS
            { "B2", Millimeters(500, 707)},
            { "B3", Millimeters(353, 500)},
            { "B4", Millimeters(250, 354)},
            { "B5", Millimeters(182, 257)},
            { "B6", Millimeters(125, 176)},
            { "B4Envelope", Millimeters(250, 353)},
            { "B5Envelope", Millimeters(176, 250)},
            { "B6Envelope", Millimeters(176, 125)},
       };

        #endregion
    }
}
