/*
 * Turns a PDF color space object into a name string used to judge whether content is colored or
 * mono. GetColorSpaceName accepts a name, a reference to a name or array, or an array, and hands
 * arrays to ResolveColorSpace. That method refines /ICCBased, /Indexed, /Separation and /DeviceN
 * into a base name or an '-AssumeMono' or '-AssumeColor' variant, recursing through
 * GetColorSpaceName for base and alternate spaces. HasColorInLookupBytes and the IsColorIn helpers
 * scan palette bytes, counting an entry as colored when its channels differ by more than
 * ColorThresholdInt.
 */
using System;
using System.Linq;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public class ColorSpace
    {
        /// <summary>
        /// RGB channel differences, or the CMYK sum C+M+Y, must exceed 8 to count as color.
        /// </summary>
        public const int ColorThresholdInt = 8;

        public static readonly string[] KnownColorSpaces = {
            "/DeviceRGB",
            "/DeviceCMYK",
        };

        /// <summary>
        /// null is listed so that an unresolved name counts as mono in the Any and All checks
        /// below.
        /// </summary>
        public static readonly string[] KnownMonoSpaces = {
            "/DeviceGray",
            "/CalGray",
            null, // Invalid or default
        };

        public string Name { get; }

        public ColorSpace(PdfObject colorspace, PageTreeWalkEnv env)
        {
            Name = GetColorSpaceName(colorspace, env);
        }

        public static string GetColorSpaceName(PdfObject colorspace, PageTreeWalkEnv env)
        {
            var name = (colorspace as PdfNameObject)?.Name;

            if (name == null)
            {
                var reference = colorspace as PdfObjectReference;
                if (reference != null)
                {
                    // A reference may point at an array, which the next step then handles.
                    colorspace = env.Resolver.Dereference(reference);
                    name = (colorspace as PdfNameObject)?.Name;
                }
            }

            if (name == null)
            {
                var array = colorspace as PdfArrayObject;
                if (array != null)
                {
                    name = ResolveColorSpace(null, array, env);
                }
            }

            // Null when the object is neither a name nor an array, directly or through one
            // reference.
            return name;
        }

        private static string ResolveColorSpace(string name, PdfArrayObject array, PageTreeWalkEnv env)
        {
            if (array == null)
                return name;

            var items = array.Objects?.ToArray();

            // The array's first name selects the family; the name argument is kept only when the
            // first item is not a name.
            name = (items?.FirstOrDefault() as PdfNameObject)?.Name ?? name;

            switch (name)
            {
                case "/ICCBased":
                    {
                        // http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdfreference1.7old.pdf Page 167
                        // Examine LAST ref object from the array. This provides a better alternative for detecting mono space colors.
                        var iccStreamRef = array.Objects?.LastOrDefault();
                        // The last array item is the ICC profile stream. An /Alternate name in its
                        // dictionary wins; otherwise /N of 1 gives /DeviceGray, and anything else
                        // leaves the result as /ICCBased.
                        var res = env.Resolver?.DereferenceIfNeeded(iccStreamRef);
                        var stream = res as PdfStreamObject;
                        var dic = stream?.Dictionary ?? res as PdfDictionaryObject;

                        // Check for alternative fallback
                        var alternate = dic?.GetItemAsName("/Alternate");
                        if (!string.IsNullOrEmpty(alternate))
                            return alternate;

                        // Detect by channel count
                        var channelCount = dic?.GetItemAsInteger("/N");
                        if (channelCount == 1)
                            return "/DeviceGray";
                    }
                    break;

                case "/Indexed":
                    //http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdfreference1.7old.pdf Page 176
                    if (items != null && items.Length == 4)
                    {
                        // items: [ name, baseName, hival, lookupTable(string) ]
                        var baseColorSpaceName = GetColorSpaceName(items[1], env);
                        // hival, the largest palette index, so the palette has hival+1 entries; a
                        // missing or non-numeric value counts as 0.
                        var maxIndex = (items[2] as PdfNumericObject)?.AsInt32() ?? 0;

                        if (KnownMonoSpaces.Any(x => x == baseColorSpaceName))
                            return "/Indexed-AssumeMono";
                        if (maxIndex < 1)
                            return "/Indexed-AssumeMono";

                        // The palette may be an inline string or a stream, which is decoded;
                        // anything else leaves it null.
                        var lookupBytes = env.Resolver.DereferenceIfNeeded(items[3]) is PdfStringObject bytes ?
                            bytes.HexBytes :
                            (env.Resolver.DereferenceIfNeeded(items[3]) as PdfStreamObject)?.GetStreamDecoded(env.Resolver).ReadToEnd();

                        var hasColor = HasColorInLookupBytes(baseColorSpaceName, lookupBytes, maxIndex + 1);

                        // Only a definite false makes it mono. When the palette check gives true
                        // or null, an RGB or CMYK base counts as color, and any other base falls
                        // through to plain /Indexed.
                        if (hasColor == false)
                            return "/Indexed-AssumeMono";

                        if (KnownColorSpaces.Any(x => x == baseColorSpaceName))
                            return "/Indexed-AssumeColor";
                    }
                    break;

                case "/Separation":
                    // The items are name, colorant, alternate space and tint transform; the
                    // separation counts as color only when the alternate space is not mono and the
                    // colorant is neither /None nor /Black.
                    if (items != null && items.Length == 4
                        && IsLikelyColor(items[2], env))
                    {
                        var colorName = (items[1] as PdfNameObject)?.Name;
                        switch (colorName)
                        {
                            case "/None":
                            case "/Black":
                                // Neither, continue on
                                break;

                            default:
                                return "/Separation-AssumeColor";
                        }
                    }
                    break;

                case "/DeviceN":
                    // items[2] is the alternate space here as well.
                    if (items != null && items.Length>=4 &&
                        IsLikelyColor(items[2], env))
                    {
                        return "/DeviceN-AssumeColor";
                    }
                    break;
            }

            // Unrefined cases return the family name itself, such as /Indexed.
            return name;
        }

        private static bool IsLikelyColor(PdfObject colorspace, PageTreeWalkEnv env)
        {
            // Any name outside KnownMonoSpaces counts as color; an unresolvable space gives null,
            // which counts as mono.
            var csName = GetColorSpaceName(colorspace, env);

            // Friendly guess.
            return KnownMonoSpaces.All(x => x != csName);
        }

        public static bool? HasColorInLookupBytes(string baseColorSpaceName, byte[] lookupBytes, int entries)
        {
            if (lookupBytes == null)
                return null;

            // Bytes per entry, by integer division; 256 RGB entries in 768 bytes give 3. Missing
            // bytes, an unexpected stride or a base other than RGB or CMYK return null, meaning
            // unknown.
            var stride = lookupBytes.Length / entries;

            switch (baseColorSpaceName)
            {
                case "/DeviceRGB":
                    //check stream size is exactly what is expected
                    if (stride != 3)
                    {
                        Logger.LogError($"Invalid channel count {stride} for '{baseColorSpaceName}'");
                        return null;
                    }
                    return Enumerable.Range(0, entries).Any(i => IsColorInRGB(lookupBytes, i * 3));
                case "/DeviceCMYK":
                    //check stream size is exactly what is expected
                    if (stride != 4)
                    {
                        Logger.LogError($"Invalid channel count {stride} for '{baseColorSpaceName}'");
                        return null;
                    }
                    return Enumerable.Range(0, entries).Any(i => IsColorInCMYK(lookupBytes, i * 4));
                default:
                    Logger.LogError($"BaseColorSpace {baseColorSpaceName} not supported");
                    return null;
            }
        }

        public static bool IsColorInRGB(byte[] bs, int offset = 0)
        {
            if (bs.Length < offset + 3) return false;
            // Sums the pairwise channel differences: 100,104,100 gives 4+4+0 = 8, not color, while
            // 100,105,100 gives 10, which is color. Too few bytes count as not color.
            return Math.Abs(bs[offset + 0] - bs[offset + 1]) +
                   Math.Abs(bs[offset + 1] - bs[offset + 2]) +
                   Math.Abs(bs[offset + 2] - bs[offset + 0]) >
                   ColorThresholdInt;
        }

        public static bool IsColorInCMYK(byte[] bs, int offset = 0)
        {
            if (bs.Length < offset + 4) return false;
            // K is ignored, so pure black 0,0,0,255 sums to 0 and is not color.
            return bs[offset + 0] + bs[offset + 1] + bs[offset + 2] > ColorThresholdInt;
        }
    }
}
