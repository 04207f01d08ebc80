/*
 * Decides whether a PDF page paints anything in color, and can also gather the text it shows.
 * Content-stream tokens are read in order: operands are pushed onto an argument stack until an
 * operator arrives, and the operator pops the number of parameters it declares. Color-space and
 * color-setting operators update a current GraphicsState, which q and Q save and restore, and each
 * painting operator checks that state. XObjects painted by Do are resolved through the
 * PageTreeWalkEnv and analysed once: images by sampling their decoded bytes, forms by running a
 * nested analysis. The verdict for each XObject is cached in the env. Annotations are judged
 * separately, by their /C and /IC color arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritro.Mps.PdfAnalyser.PdfGraphics;

namespace Evritro.Mps.PdfAnalyser {
    public class PageAnalyser {
        /// <summary>
        /// Creates a fresh analyser for each stream, so the argument stack and state stack start
        /// empty and the current state starts as default: no color spaces set and nothing in color.
        /// </summary>
        public static PageContentResult AnalysePageContent(Stream graphicStream, PageTreeWalkEnv env, bool extractText = false) {
            return new PageAnalyser(env, extractText).AnalysePageContent(graphicStream);
        }

        /// <summary>
        /// Any exception from the annotation walk becomes a non-color result whose Remark holds the
        /// exception message, so one bad annotation cannot abort the caller.
        /// </summary>
        public static PageContentResult AnalysePageAnnotsNoThrow(PdfObject annots, IPdfObjectResolver resolver) {
            try {
                return AnalysePageAnnots(annots, resolver);
            }
            catch (Exception e) {
                return new PageContentResult {
                    Remark = e.Message,
                };
            }
        }

        /// <summary>
        /// Holds the operands read since the last operator, pushed in stream order, so the last
        /// operand is on top.
        /// </summary>
        private readonly Stack<ICmdToken> _argumentStack = new Stack<ICmdToken>();
        /// <summary>
        /// GraphicsState is a struct, so q pushes a copy, and later changes to _currentState cannot
        /// leak into a saved state.
        /// </summary>
        private readonly Stack<GraphicsState> _stateStack = new Stack<GraphicsState>();
        private readonly PageTreeWalkEnv _env;
        private readonly bool _extractText;

        private GraphicsState _currentState;

        private PageAnalyser(PageTreeWalkEnv env, bool extractText) {
            _env = env;
            _extractText = extractText;
        }

        /// <summary>
        /// Each token is either stacked as an operand or handled as an operator. Once color is
        /// found, the method returns at once unless text is being extracted, because extraction
        /// needs the whole stream. The painting-command count reaches Remark only when the stream
        /// is read to the end.
        /// </summary>
        private PageContentResult AnalysePageContent(Stream contentStream) {
            var result = new PageContentResult();
            var reader = new CmdTokenizer(contentStream);
            var paintingCmdCount = 0;
            for (var operand = reader.ReadNextToken(); operand != null; operand = reader.ReadNextToken()) {
                if (operand is OpCodeToken operation) {
                    // When an operator declares no parameters, its operands stay on the stack. The
                    // ID and EI cases read the stack directly for that reason.
                    var arguments = operation.Parameters > 0 ? PopArguments(operation.Parameters) : null;

                    switch (operation.Code) {
                        case "q":
                            _stateStack.Push(_currentState);
                            break;

                        case "Q":
                            // A Q with no matching q resets the state to default rather than
                            // throwing.
                            _currentState = _stateStack.Count > 0 ? _stateStack.Pop() : default;
                            break;

                        case "CS":
                            // Only the color space changes here; the in-color flag keeps its old
                            // value until a color is set.
                            _currentState.StrokingColorSpace = GetParameterAsColorSpace(arguments);
                            break;

                        case "cs":
                            _currentState.FillingColorSpace = GetParameterAsColorSpace(arguments);
                            break;

                        case "SC":
                        case "SCN":
                            // The color is judged against the stroking color space chosen by an
                            // earlier CS, so the order of CS and SC matters.
                            _currentState.StrokingInColor = IsSettingColor(arguments, true);
                            break;

                        case "sc":
                        case "scn":
                            _currentState.FillingInColor = IsSettingColor(arguments, false);
                            break;

                        case "G":
                            // A gray color is never counted as color, whatever its value.
                            _currentState.StrokingColorSpace = "/DeviceGray";
                            _currentState.StrokingInColor = false;
                            break;

                        case "g":
                            _currentState.FillingColorSpace = "/DeviceGray";
                            _currentState.FillingInColor = false;
                            break;

                        case "RG":
                            _currentState.StrokingColorSpace = "/DeviceRGB";
                            // The space must be set before IsSettingColor runs, because that
                            // method switches on the current color space. For example, "1 0 0 RG"
                            // gives true and "0.5 0.5 0.5 RG" gives false.
                            _currentState.StrokingInColor = IsSettingColor(arguments, true);
                            break;

                        case "rg":
                            _currentState.FillingColorSpace = "/DeviceRGB";
                            _currentState.FillingInColor = IsSettingColor(arguments, false);
                            break;

                        case "K":
                            _currentState.StrokingColorSpace = "/DeviceCMYK";
                            _currentState.StrokingInColor = IsSettingColor(arguments, true);
                            break;

                        case "k":
                            _currentState.FillingColorSpace = "/DeviceCMYK";
                            _currentState.FillingInColor = IsSettingColor(arguments, false);
                            break;

                        // Operators for Text

                        case "Tf":  // Set the text font, Tf; see "Text State"
                            // operator must have operands.
                            _currentState.FontName = arguments[0] as NameToken;
                            _currentState.FontSize = arguments[1] as NumberToken;
                            break;

                        case "Tr":  // Set the text rendering mode, Tmode, to determine whether showing text shall cause glyph outlines to be stroked, filled, used as a clipping boundary, or some combination of the three (see "Text Rendering Mode"); see "Text State"
                            // A missing or non-numeric operand falls back to mode 0, which fills
                            // text.
                            _currentState.TextRenderingMode = GetParameterAs<NumberToken>(arguments)?.AsInteger() ?? 0;
                            break;

                        case "Tj":  // Show a text string, Tj; see "Text-Showing Operators".
                        case "TJ":  // Show one or more text strings, allowing individual glyph positioning, TJ; see "Text-Showing Operators".
                        case "\"":  // Move to the next line and show a text string, using aw as the word spacing and ac as the character spacing (see "Spacing Parameters")
                        case "'":   // Move to the next line and show a text string, ", aw, ac, and string, respectively; see "Text-Showing Operators".

                            if (_extractText) {
                                // The ' and " operators start a new line, so CRLF goes before
                                // their text. Tj and TJ are separated by a space from any text
                                // gathered earlier.
                                if (operation.Code.First() != 'T') {
                                    // " and '
                                    result.AddText("\r\n");
                                }
                                else if (result.Text != null) {
                                    result.AddText(" ");
                                }

                                result.AddText(ExtractText(arguments, operation));
                            }
                            

                            // Text counts as color only if the rendering mode actually fills or
                            // strokes with a colored state. Mode 3 (invisible) never counts.
                            if (_currentState.ShowingTextInColor()) {
                                result.MarkAsColor("found color text");
                            }

                            paintingCmdCount++;
                            break;
                        

                        // Operators for Path Painting
                        
                        case "S":  // Stroke the path,S; see "Path-Painting Operators"
                        case "s":  // Close and stroke the path, s; see "Path-Painting Operators"
                            // S and s only stroke, so only the stroking flag matters.
                            if (_currentState.StrokingInColor) {
                                result.MarkAsColor("found shape stroked in color");
                            }

                            paintingCmdCount++;
                            break;

                        case "f*":  // Fill the path, using the even-odd rule to determine the region to fill, f*; see "Path-Painting Operators"
                        case "F":   // Deprecated(!); synonym for f.
                        case "f":   // Fill the path, using the nonzero winding number rule to determine the region to fill, f; see "Path-Painting Operators"
                            if (_currentState.FillingInColor) {
                                result.MarkAsColor("found shape filled in color");
                            }

                            paintingCmdCount++;
                            break;
                        
                        case "B*":  // Fill and then stroke the path, using the even-odd rule to determine the region to fill, B*; see "Path-Painting Operators"
                        case "b*":  // Close, fill, and then stroke the path, using the even-odd rule to determine the region to fill, b*; see "Path-Painting Operators"
                        case "B":   // Fill and then stroke the path, using the nonzero winding number rule to determine the region to fill, B; see "Path-Painting Operators"
                        case "b":   // Close, fill, and then stroke the path, using the nonzero winding number rule to determine the region to fill, b; see "Path-Painting Operators"
                            // These operators both fill and stroke, so either flag is enough.
                            if (_currentState.FillingInColor || _currentState.StrokingInColor) {
                                result.MarkAsColor("found shape painted in color");
                            }

                            paintingCmdCount++;
                            break;

                        // Operators for Shadings

                        // sh is not considered as a painting command here

                        // Operators for xObjects

                        case "Do":  // Paint the specified XObject. The operand must be a name that shall be looked up in the XObject subdictionary of the current resource dictionary (see "XObjects").
                            // A missing name becomes the empty string, which the env then uses as
                            // a cache key and lookup name.
                            var xObjName = GetParameterAs<NameToken>(arguments)?.Name ?? "";
                            bool? isColor = _env.GetCachedXObjectColorResult(xObjName);
                            if (isColor == null) {
                                // register the name before analysing, so that forms which paint themselves terminate
                                _env.SetCacheXObjectColorResult(xObjName, false);
                                var xObj = _env.SearchXObjectInResources(xObjName);
                                isColor = IsColorXObject(xObj);
                                // Overwrites the provisional false with the real verdict. Until
                                // then, a form reached again while it is still being analysed
                                // reads false.
                                _env.SetCacheXObjectColorResult(xObjName, isColor.Value);
                            }

                            if (isColor == true) {
                                result.MarkAsColor("found xObject in color");
                            }

                            paintingCmdCount++;
                            break;

                        // Operators for Inline Images

                        case "ID":  // Begin in-line image data (see "Inline Images"). This operator shall be the end of an inline image dictionary (BI) object and shall be followed by the image data. For interpretation of the image data, see "Image Dictionaries".
                            // The inline image dictionary's entries are still on the argument
                            // stack. Any name containing RGB or CMYK, full or abbreviated, marks
                            // the image as color; no pixels are read.
                            if (_argumentStack.OfType<NameToken>().Any(x => x.Name.Contains(@"RGB") || x.Name.Contains(@"CMYK"))) {
                                result.MarkAsColor("found color inline image");
                            }

                            paintingCmdCount++;
                            break;
                            
                        case "EI":  // End in-line image object. See "Inline Images".
                            // The image data token is expected on top of the stack, right before
                            // EI.
                            if (!(_argumentStack.FirstOrDefault() is InlineImageDataToken)) {
                                Logger.LogError(
                                    "[PageAnalyser.AnalysePageContent] 'EI' command expects argument of InlineImageDataToken");
                            }
                            break;

                    }

                    // early exit if result is determined
                    if (result.IsColor == true && !_extractText) {
                        return result;
                    }
                }

                else {
                    _argumentStack.Push(operand);
                }
            }

            // Set only after a full pass; an early return leaves Remark to the MarkAsColor calls.
            result.Remark = $"{paintingCmdCount} painting cmds";
            return result;
        }


        /// <summary>
        /// For TJ, the string elements are concatenated and numeric positioning entries are
        /// dropped, so [(Hel) -20 (lo)] gives "Hello". For other operators, the first operand must
        /// be a string; anything else gives null.
        /// </summary>
        private string ExtractText(IReadOnlyList<ICmdToken> tokens, OpCodeToken operation) {
            var first = tokens.FirstOrDefault();
            // For "TJ"
            if (first is ArrayToken array && operation.Code == "TJ") {
                return array.Objects.OfType<StringToken>().Select(x => x.String).Aggregate("", (a, b) => a + b);
            }

            if (first is StringToken str) {
                return str.String;
            }

            return null;
        }


        /// <summary>
        /// A null stream, or a dictionary whose /Type is present but not /XObject, counts as
        /// non-color. For images, a color space ending in AssumeMono, or a gray or missing space,
        /// gives false. Any other space gives true unless the pixel bytes say otherwise. If width
        /// or height is missing or zero, the verdict rests on the color space alone. A decode error
        /// is logged and keeps that verdict. Forms are analysed recursively, and an error there
        /// gives false. Other subtypes give false.
        /// </summary>
        private bool IsColorXObject(PdfStreamObject xobj) {
            
            if (xobj == null) {
                return false;
            }

            var type = xobj.Dictionary?.GetItemAsName(@"/Type");
            var subType = xobj.Dictionary?.GetItemAsName(@"/Subtype");

            if (type != null && type != "/XObject") {
                return false;
            }


            var colorspaceObj = xobj.Dictionary?[@"/ColorSpace"];
            var colorspace = PdfGraphics.ColorSpace.GetColorSpaceName(colorspaceObj, _env);

            var result = false;
            if (subType == "/Image") {
                if (colorspace?.EndsWith(@"AssumeMono", StringComparison.OrdinalIgnoreCase) == true) {
                    return false;
                }

                // The null entry in _monoColorSpaces means an image with no resolvable color space
                // counts as monochrome.
                result = !_monoColorSpaces.Any(x => x == colorspace);
                if (result) {
                    var w = xobj.Dictionary?.GetItemAsInteger("/Width") ?? 0;
                    var h = xobj.Dictionary?.GetItemAsInteger("/Height") ?? 0;
                    if (w * h > 0) {
                        try {
                            using (var stream = xobj.GetStreamDecoded(_env.Resolver)) {
                                result = IsColorInImage(stream, w, h, colorspace);
                            }
                        }
                        catch (Exception e) {
                            Logger.LogError($"[PageAnalyser.IsColorXObject] Ignore exception: {e.Message}");
                        }
                    }
                }
            }
            else if (subType == "/Form") {
                try {
                    var resObj = xobj.Dictionary?.GetItem("/Resources");
                    // The child env has the current env as parent. Resource lookups therefore fall
                    // back from the form's /Resources to the enclosing ones, and the XObject cache
                    // is shared. Paper size and rotation are inherited because null is passed.
                    var env = new PageTreeWalkEnv(_env, null, null, resObj);
                    using (var stream = xobj.GetStreamDecoded(_env.Resolver)) {
                        // The nested analysis runs without text extraction, so it stops at the
                        // first color it finds.
                        result = AnalysePageContent(stream, env).IsColor;
                    }
                }
                catch {
                    // ignore
                }
            }

            return result;
        }

        /// <summary>
        /// DeviceRGB, DeviceCMYK, null and blank names are returned as they are. Any other name is
        /// looked up in the /ColorSpace resources and resolved to a name by
        /// ColorSpace.GetColorSpaceName; IsSettingColor switches on that name.
        /// </summary>
        private string GetParameterAsColorSpace(IReadOnlyList<ICmdToken> tokens) {
            var name = GetParameterAs<NameToken>(tokens)?.Name;
            if (IsKnownColorSpace(name) || string.IsNullOrWhiteSpace(name)) {
                return name;
            }
            return PdfGraphics.ColorSpace.GetColorSpaceName(_env.SearchColorSpaceInResources(name), _env);
        }

        private float[] GetParametersAsFloat(IReadOnlyList<ICmdToken> tokens) {
            // Non-number operands, including padding ErrorTokens, become 0.
            return tokens.Select(x => (x as NumberToken)?.AsFloat() ?? 0).ToArray();
        }

        /// <summary>
        /// Logs and returns default instead of throwing when the list is null, too short, or holds
        /// the wrong token type. For reference token types, default is null, which callers turn
        /// into fallbacks with ?. and ??.
        /// </summary>
        private T GetParameterAs<T>(IReadOnlyList<ICmdToken> tokens, int index = 0) where T : ICmdToken {
            if (tokens == null) {
                Logger.LogError("[PageAnalyser.GetParameterAs] Parameter array is null.");
                return default;
            }

            if (tokens.Count <= index) {
                Logger.LogError(
                    $"[PageAnalyser.GetParameterAs] Index {index} out of bound {tokens.Count}.");
                return default;
            }

            if (tokens[index] is T t) {
                return t;
            }

            Logger.LogError(
                $"[PageAnalyser.GetParameterAs] Parameter is {tokens[index].Type}. Expected: {typeof(T).Name}");
            return default;
        }

        /// <summary>
        /// Popping into a second stack reverses the order twice, so the list is in stream order.
        /// For example, operands 1 0 0 come back as [1, 0, 0]. If too few operands are stacked,
        /// ErrorTokens fill the front of the list.
        /// </summary>
        private IReadOnlyList<ICmdToken> PopArguments(int count) {
            if (_argumentStack.Count < count) {
                Logger.LogError(
                    $"[PageAnalyser.PopArguments] Stack only contains {_argumentStack.Count} arguments. Expected to pop: {count}");
            }

            var result = new Stack<ICmdToken>();
            for (var i = 0; i < count; i++) {
                result.Push(_argumentStack.Count > 0 ? _argumentStack.Pop() : ErrorToken.Instance);
            }

            return result.ToList();
        }

        /// <summary>
        /// Only these names skip the resource lookup in GetParameterAsColorSpace.
        /// </summary>
        private static bool IsKnownColorSpace(string colorspace) {
            return _knownColorSpaces.Any(x => x == colorspace);
        }

        /// <summary>
        /// Decides from the current color space whether the color components are colored. When the
        /// operator supplied no arguments, it pops the expected count itself: 3 for RGB, 4 for
        /// CMYK, 1 for the AssumeColor spaces. Lab and Pattern always count as color. Gray, unknown
        /// and unset spaces never do. In the AssumeColor spaces, any first component above 0.01
        /// counts.
        /// </summary>
        private bool IsSettingColor(IReadOnlyList<ICmdToken> arguments, bool forStroking) {
            switch (forStroking ? _currentState.StrokingColorSpace : _currentState.FillingColorSpace) {
                case "/DeviceGray":
                case "/CalGray":
                    return false;

                case "/DeviceRGB":
                case "/CalRGB":
                case "/ICCBased":
                    return IsColorInRGBfloat(GetParametersAsFloat(arguments ?? PopArguments(3)));

                case "/DeviceCMYK":
                    return IsColorInCMYKfloat(GetParametersAsFloat(arguments ?? PopArguments(4)));
                
                case "/Lab":
                    return true;
                
                case "/Separation-AssumeColor":
                case "/DeviceN-AssumeColor":
                case "/Indexed-AssumeColor":
                    return GetParametersAsFloat(arguments ?? PopArguments(1)).FirstOrDefault() > 0.01;
                    
                case "/Pattern":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies to components in the 0 to 1 range of operator operands.
        /// </summary>
        private const float _colorThresholdFloat = 0.03f;
        private static readonly string[] _knownColorSpaces = {
            "/DeviceRGB",
            "/DeviceCMYK",
        };
        private static readonly string[] _monoColorSpaces = {
            "/DeviceGray",
            "/CalGray",
            null,
        };

        /// <summary>
        /// Applies to 0 to 255 byte components of decoded image data.
        /// </summary>
        private const float _colorThresholdInt = 8.0f;

        /// <summary>
        /// Bytes per pixel is guessed from the decoded length divided by the pixel count. For
        /// example, a 100x100 image of 30000 bytes gives 3. Fewer than 3 bytes is treated as
        /// monochrome; more than 5 is treated as color without reading any pixels. CMYK spaces use
        /// the CMYK checker and all others the RGB one.
        /// </summary>
        private static bool IsColorInImage(Stream image, int w, int h, string colorSpace) {
            var pixelSize = w * h;
            var singlePixelSize = (int)image.Length / pixelSize;
            if (singlePixelSize < 3) {
                return false;
            }

            if (singlePixelSize > 5) {
                return true;
            }

            var buffer = new byte[singlePixelSize];
            var checker = colorSpace.Contains(@"CMYK") ? (Func<byte[], bool>)IsColorInCMYK : IsColorInRGB;
            // Large seekable images over 40000 pixels are sampled rather than read whole: the
            // seven rows at each eighth of the height, then the middle pixel of every row.
            if (image.CanSeek && pixelSize > 40000) {
                foreach (var row in new[] {
                    h / 8,
                    h * 2/ 8,
                    h * 3 / 8,
                    h * 4 / 8,
                    h * 5 / 8,
                    h * 6 / 8,
                    h * 7 / 8,
                }) {
                    // The byte offset of a row start is width × row × bytes per pixel.
                    image.Seek(w * row * singlePixelSize, SeekOrigin.Begin);
                    for (var i = 0; i < w; ++i) {
                        image.ReadAllBytes(buffer);
                        if (checker.Invoke(buffer)) {
                            return true;
                        }
                    }
                }

                for (var i = 0; i < h; ++i) {
                    image.Seek((w * i + w / 2) * singlePixelSize, SeekOrigin.Begin);
                    image.ReadAllBytes(buffer);
                    if (checker.Invoke(buffer)) {
                        return true;
                    }
                }

                return false;
            }

            // Smaller or non-seekable images are read pixel by pixel, and every pixel except the
            // first three and the last two is checked.
            for (var i = 0; i < pixelSize; ++i) {
                image.ReadAllBytes(buffer);
                if (i > 2 & i < pixelSize - 2 && checker.Invoke(buffer)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the pairwise channel differences. For example, (200,190,190) gives 10+0+10 = 20
        /// &gt; 8, which is color; (128,130,129) gives 4, which is gray.
        /// </summary>
        private static bool IsColorInRGB(byte[] bs) {
            if (bs.Length < 3) {
                return false;
            }
            return 
                Math.Abs(bs[0] - bs[1]) +
                Math.Abs(bs[1] - bs[2]) +
                Math.Abs(bs[2] - bs[0])
                > _colorThresholdInt;
        }

        /// <summary>
        /// Adds cyan, magenta and yellow and ignores black, so pure black ink such as (0,0,0,255)
        /// gives 0 and is not color.
        /// </summary>
        private static bool IsColorInCMYK(byte[] bs) {
            if (bs.Length != 4) {
                return false;
            }

            return bs[0] + bs[1] + bs[2] > _colorThresholdInt;
        }

        /// <summary>
        /// Works like the byte check on 0 to 1 floats. For example, (0.5,0.51,0.5) sums to 0.02 ≤
        /// 0.03, so it is not color.
        /// </summary>
        private static bool IsColorInRGBfloat(float[] fs) {
            if (fs.Length < 3) {
                return false;
            }

            return
                Math.Abs(fs[0] - fs[1]) +
                Math.Abs(fs[1] - fs[2]) +
                Math.Abs(fs[2] - fs[0])
                > _colorThresholdFloat;
        }
        /// <summary>
        /// Exactly four components are required. Black is ignored, as in the byte version.
        /// </summary>
        private static bool IsColorInCMYKfloat(float[] fs) {
            if (fs.Length != 4) {
                return false;
            }

            return fs[0] + fs[1] + fs[2] > _colorThresholdFloat;
        }


        /// <summary>
        /// A reference is dereferenced first. A dictionary is judged as one annotation, and an
        /// array is walked, returning the first color result. Hidden annotations and dictionaries
        /// with a non-/Annot /Type give a non-color result. A /C or /IC array of 3 numbers is
        /// checked as RGB and one of 4 as CMYK. Shorter arrays, such as a single gray value, are
        /// skipped.
        /// </summary>
        private static PageContentResult AnalysePageAnnots(PdfObject annots, IPdfObjectResolver resolver) {
            if (annots is PdfObjectReference objRef) {
                var obj = resolver.Dereference(objRef);
                if (obj is PdfDictionaryObject dict) {
                    var type = dict.GetItemAsName("/Type");
                    
                    // exclude all hidden annotations
                    const int hFlags = 1 << 0 | 1 << 1; // "/Invisible" | "/Hidden" 
                    if (((dict.GetItemAsInteger("/F") ?? 0) & hFlags) != 0 || type != null && type != "/Annot") {
                        return new PageContentResult();
                    }

                    var subType = dict.GetItemAsName("/Subtype");
                    var cFlags = new[] { "/C", "/IC" };
                    foreach (var cFlag in cFlags) {
                        // A non-numeric array entry makes Cast throw; AnalysePageAnnotsNoThrow
                        // turns that into a Remark.
                        var borderOrBkColors = (dict[cFlag] as PdfArrayObject)?.Objects?.Cast<PdfNumericObject>().Select(x => x.AsFloat() ?? 0).ToArray();
                        if (borderOrBkColors != null && borderOrBkColors.Length > 2) {
                            if (borderOrBkColors.Length == 3 && IsColorInRGBfloat(borderOrBkColors) || borderOrBkColors.Length == 4 && IsColorInCMYKfloat(borderOrBkColors)) {
                                return new PageContentResult {
                                    IsColor = true,
                                    Remark = $"found color {subType} annotation",
                                };
                            }
                        }
                    }
                }
                else if (obj is PdfArrayObject) {
                    return AnalysePageAnnots(obj, resolver);
                }
            }
            else if (annots is PdfArrayObject arr) {
                foreach (var item in arr.Objects) {
                    var result = AnalysePageAnnots(item, resolver);
                    if (result.IsColor) {
                        return result;
                    }
                }
            }

            return new PageContentResult();
        }


        // Inner structures
        private struct GraphicsState {
            /// <summary>
            /// Text rendering modes 0, 2, 4 and 6 fill glyphs, and 1, 2, 5 and 6 stroke them. Modes
            /// 3 and 7 do neither, so text in those modes never counts as color.
            /// </summary>
            private static readonly int[] ModesWithFilling = { 0, 2, 4, 6 };
            private static readonly int[] ModesWithStroking = { 1, 2, 5, 6 };

            public string StrokingColorSpace;
            public string FillingColorSpace;
            public bool StrokingInColor;
            public bool FillingInColor;
            public int TextRenderingMode;

            public NameToken FontName;
            public NumberToken FontSize;

            public bool ShowingTextInColor() {
                return StrokingInColor && IsStrokingText(TextRenderingMode) || FillingInColor && IsFillingText(TextRenderingMode);
                
            }

            private static bool IsFillingText(int mode) {
                return ModesWithFilling.Any(x => x == mode);
            }

            private static bool IsStrokingText(int mode) {
                return ModesWithStroking.Any(x => x == mode);
            }
        }
    }
}
