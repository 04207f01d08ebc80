using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Single use: results and walk state build up in fields, so each Analyse call creates a fresh
    /// instance.
    /// </summary>
    public class PdfAnalyser
    {
        #region Fields

        private PdfHeader _header;
        private PdfStartXRef _lastStartXRef;
        private PdfXRefMap _xrefMap;
        private PdfDictionaryObject _rootDict;
        private readonly Stream _stream;

        private readonly bool _extractText;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Static, so it applies to every analysis in the process. When false, the first failing
        /// page aborts the whole walk.
        /// </summary>
        public static bool ContinueOnPerPageError;

        private readonly PdfAnalyserResult _result = new PdfAnalyserResult();

        // object numbers of the '/Pages' nodes and content arrays on the current walk path
        private readonly HashSet<object> _pagesPath = new HashSet<object>();
        private readonly HashSet<object> _contentsPath = new HashSet<object>();

        #endregion

        #region Public methods/Operators/Properties

        private PdfAnalyser(Stream stream, CancellationToken ct, bool extractText)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _cancellationToken = ct;
            _extractText = extractText;
        }

        /// <summary>
        /// Analyse a pdf file stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static PdfAnalyserResult Analyse(Stream stream)
        {
            return Analyse(stream, CancellationToken.None, false);
        }

        /// <summary>
        /// Analyse a pdf file stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static PdfAnalyserResult Analyse(Stream stream, bool extractText)
        {
            return Analyse(stream, CancellationToken.None, extractText);
        }

        /// <summary>
        /// Analyse a pdf file stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public static PdfAnalyserResult Analyse(Stream stream, CancellationToken ct, bool extractText = false)
        {
            PdfAnalyser analyser = new PdfAnalyser(stream, ct, extractText);

            return analyser.AnalyseInternal();
        }

        /// <summary>
        /// Start the actual analysing operation
        /// </summary>
        private PdfAnalyserResult AnalyseInternal()
        {
            // the 'using' of a stream is up to caller

            var timer = Stopwatch.StartNew();
            // The steps depend on each other in order: the header offset is needed to read xrefs,
            // and the xref map is needed to resolve the catalog and pages. Any exception,
            // cancellation included, returns the partial result with Exception set instead of
            // propagating.
            try
            {
                _result.FileSize = (int) _stream.Length;

                FindHeader(); // header and misc
                FindLastStartxref(); // read xref table

                BuildObjectReferenceMap(); // merge xrefs to a 'map'
                FindCatalog(); // get page catalog for root
                WalkPageTree(); // walk down the tree with each nodes
            }
            catch (Exception ex)
            {
                // try fallback, may need to do something for better hit rate
                if (_result.Pages == 0 && _header != null)
                {
                    _result.Pages = GetPageCountByPatternMatchingNoThrow();
                }

                _result.ProcessTime = timer.Elapsed;
                _result.Exception = ex;

                return _result;
            }

            _result.ProcessTime = timer.Elapsed;

            return _result;
        }

        /// <summary>
        /// Find PDF header, ensure correctness
        /// </summary>
        private void FindHeader()
        {
            _header = PdfHeader.Read(_stream);
            if (_header == null)
            {
                throw new InvalidOperationException("PdfHeader.FindHeader - Cannot locate PDF header.");
            }

            _result.Version = _header.Header;
        }

        /// <summary>
        /// Find 'xstartxref' when appropriate, ensure correctness
        /// </summary>
        private void FindLastStartxref()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            // check 64 bytes tail first, if failed, check 1K tail
            // should be enough unless file is tampered
            _lastStartXRef = PdfStartXRef.FindLastStartxref(_stream, 64) ?? PdfStartXRef.FindLastStartxref(_stream, 1024);
            if (_lastStartXRef == null)
            {
                throw new InvalidOperationException("PdfHeader.FindHeader - Cannot locate 'startxref'.");
            }
        }

        private void BuildObjectReferenceMap()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            _xrefMap = PdfXRefMap.Build(_stream, _header, _lastStartXRef.StartXRef);
            if (_xrefMap == null)
            {
                throw new InvalidOperationException("PdfAnalyser.BuildObjectReferenceMap - Failed to build reference map.");
            }

            _result.Permissions = _xrefMap.PdfPermissions;
        }

        private void FindCatalog()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            PdfObjectReference rootRef = null;
            PdfObjectReference infoRef = null;
            // Trailers are walked from the newest back through PrevMap until one has /Root. /Info
            // comes from that same trailer, so an /Info present only in an older trailer is not
            // seen.
            for (var map = _xrefMap; rootRef == null && map != null; map = map.PrevMap)
            {
                rootRef = map.Dictionary?.GetItem("/Root") as PdfObjectReference;
                infoRef = map.Dictionary?.GetItem("/Info") as PdfObjectReference;
            }
            if (rootRef == null)
            {
                throw new InvalidOperationException("PdfAnalyser - Cannot locate Root object.");
            }

            // find info dict
            var info = Resolve(rootRef, true);
            var infoDict = Resolve(infoRef)?.Object as PdfDictionaryObject;
            if (infoDict != null)
            {
                _result.Creator = GetString(infoDict["/Creator"]);
                _result.Producer = GetString(infoDict["/Producer"]);
            }

            _rootDict = info.Object as PdfDictionaryObject;
            // A non-dictionary root and a missing /Type both fail here.
            if (_rootDict?.GetItemAsName("/Type") != "/Catalog")
            {
                throw new InvalidOperationException("PdfAnalyser - Root is not a catalog.");
            }
        }

        private void WalkPageTree()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            // walk the '/Pages' of '/Catalog' iteratively DFS

            // start at root first
            var ro = _rootDict["/Pages"] as PdfObjectReference;
            var root = Resolve(ro).Object as PdfDictionaryObject;

            // root must be a dictionary
            if (root == null || root.GetItemAsName("/Type") != "/Pages")
            {
                throw new InvalidOperationException("PdfAnalyser.WalkPageTree - Cannot load Pages dictionary.");
            }

            // achitecture role suggests each node should have 'Count'
            // but not mandatory in spec
            _result.Pages = root.GetItemAsInteger("/Count") ?? 0;

            // kids must be an array
            var kids = root["/Kids"] as PdfArrayObject;
            var resources = root["/Resources"];
            var paperSize = GetPaperSizeFromDictionary(root);
            var rotate = root.GetItemAsInteger("/Rotate");

            var env = new PageTreeWalkEnv(_xrefMap, paperSize, rotate, resources);

            // The root is on the path, so a kid referring back to it is caught as a cycle.
            _pagesPath.Add(ro.ObjectNumber);

            try
            {
                // Assigned before walking, so pages collected before a failure still reach the
                // caller.
                _result.PageResults = env.Pages;
                WalkPageTree(kids, env);
            }
            finally
            {
                // use page's paper size
                // if root has a size, that overrides a lot because caller may want to know
                // which paper size is most appropriate to be printed with
                var results = env.Pages;
                // A root MediaBox wins. Otherwise the first page that has a size is used, rotated
                // by that page's own rotation.
                _result.PaperSize = paperSize?.ApplyRotate(rotate ?? 0) ?? 
                                    results.FirstOrDefault(x => x.PaperSize != null)?.ApplyRotate();

                // stat
                _result.PagesColor = results.Count(x => x.IsColor);
            }
        }

        private int GetPageCountByPatternMatchingNoThrow()
        {
            // extract using patter, unreliable at all, tried our best 
            // the basic idea is that the dictionary starts within 64 bytes before each pattern
            // a clean environment is likely
            try
            {
                // Offsets are all collected first, because parsing a dictionary below moves the
                // stream.
                _stream.Seek(0, SeekOrigin.Begin);
                List<long> pagesOffsets = new List<long>();

                byte[] pattern = Encoding.ASCII.GetBytes("/Pages");
                while (true)
                {
                    long offset = Utilities.SearchStream(_stream, pattern);

                    if (offset == -1)
                    {
                        break;
                    }

                    pagesOffsets.Add(offset);
                }

                foreach (long pageOffset in pagesOffsets)
                {
                    // Looks back at most 64 bytes, less near the start of the file. LastIndexOf
                    // takes the "<<" nearest to "/Pages".
                    int offset = (int) Math.Min(64, pageOffset);
                    _stream.Seek(pageOffset - offset, SeekOrigin.Begin);

                    string dictStr = Encoding.ASCII.GetString(_stream.ReadAllBytes(offset));

                    int pos = dictStr.LastIndexOf("<<", StringComparison.Ordinal);
                    if (pos >= 0)
                    {
                        _stream.Seek(pageOffset - offset + pos, SeekOrigin.Begin);

                        try
                        {
                            var dict = PdfDictionaryObject.ReadDictionaryObject(_stream, null);
                            // "/Pages" also matches keys such as the catalog's /Pages entry, so
                            // the type check filters those out. The first /Pages dictionary with a
                            // /Count in file order wins.
                            if (dict.GetItemAsName("/Type") == "/Pages")
                            {
                                int? count = dict.GetItemAsInteger("/Count");
                                if (count != null)
                                {
                                    // got promising candidates
                                    return count.Value;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("[PdfAnalyser.GetPageCountByPatternMatchingNoThrow] Ignore exception '" + ex.Message + "'");
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Read a XRefTable from current filepos
        /// </summary>
        private PdfXRefTable ReadPdfXRefTable(long offset)
        {
            // Xref offsets are relative to the header, so bytes before "%PDF-" are skipped.
            _stream.Seek(_header.Offset + offset, SeekOrigin.Begin);
            var xref = PdfXRefTable.Read(_stream);

            // Comments may sit between the table and its trailer.
            while (_stream.PeekNextTokenByte() == '%')
            {
                PdfComment.Read(_stream);
            }

            // another trailers
            if (_stream.PeekNextTokenByte() == 't')
            {
                var trailer = PdfTrailerDictionary.Read(_stream);
                xref.FollowingTrailer = trailer;
            }

            return xref;
        }

        /// <summary>
        /// Resolve a Pdf ObjectReference, return null if cannot be resolved
        /// </summary>
        internal PdfIndirectObject Resolve(PdfObjectReference reference, bool throwOnEmptyResult = false)
        {
            if (reference == null)
            {
                return null;
            }

            var result = _xrefMap.Resolve(reference);

            if (result == null && throwOnEmptyResult)
            {
                throw new InvalidOperationException($"PdfAnalyser.Resolve - Cannot resolve object reference {reference.ObjectNumber}");
            }

            return result;
        }

        private void WalkPageTree(PdfArrayObject kids, PageTreeWalkEnv env)
        {
            // Only references in /Kids are walked; direct objects are skipped silently.
            foreach (var kidRef in kids.Objects.OfType<PdfObjectReference>())
            {
                // An unresolvable kid throws. A kid that is not a dictionary gets a null type and
                // fails as an invalid node.
                var kidDict = Resolve(kidRef, true).Object as PdfDictionaryObject;
                var kidType = kidDict?.GetItemAsName("/Type");
                var resources = kidDict?["/Resources"];

                var paperSize = GetPaperSizeFromDictionary(kidDict);
                var rotate = kidDict?.GetItemAsInteger("/Rotate");

                // chain environment for next walk
                var nextEnv = new PageTreeWalkEnv(env, paperSize, rotate, resources);

                if (kidType == "/Page")
                {
                    // page
                    _cancellationToken.ThrowIfCancellationRequested();

                    var contents = kidDict["/Contents"];
                    try
                    {
                        var result = AnalysePageContents(contents, nextEnv);
                        // Annotations are checked only when the content found no colour, so the
                        // content's remark is kept otherwise.
                        if (!result.IsColor)
                        {
                            var anotResult = PageAnalyser.AnalysePageAnnotsNoThrow(kidDict["/Annots"], nextEnv.Resolver);
                            if (anotResult.IsColor)
                            {
                                result.IsColor = true;
                                result.Remark = anotResult.Remark;
                            }
                        }
                        nextEnv.AddPage(result);
                    }
                    catch (Exception ex)
                    {
                        // A failed page is still recorded with its size, inherited as a page that
                        // succeeds gets it, so sizes and page order stay available even when the walk continues.
                        nextEnv.AddPage(new PageResult
                        {
                            PaperSize = nextEnv.PaperSize,
                            Remark = ex.Message,
                            Rotate = nextEnv.Rotate ?? 0
                        });

                        if (!ContinueOnPerPageError)
                        {
                            throw;
                        }
                    }
                 }
                else if (kidType == "/Pages")
                {
                    // parent node, recurse
                    _cancellationToken.ThrowIfCancellationRequested();

                    var nextKids = kidDict["/Kids"] as PdfArrayObject;
                    // The check is against ancestors only, so a page node reached by two paths is
                    // walked twice rather than rejected.
                    if (!_pagesPath.Add(kidRef.ObjectNumber))
                    {
                        throw new InvalidOperationException($"PdfAnalyser.WalkPageTree - Page tree node {kidRef.ObjectNumber} refers back to its own ancestor.");
                    }
                    try
                    {
                        WalkPageTree(nextKids, nextEnv);
                    }
                    finally
                    {
                        _pagesPath.Remove(kidRef.ObjectNumber);
                    }
                }
                else
                {
                    throw new InvalidOperationException("PdfAnalyser.WalkPageTree - Invalid tree node with type '" + kidType + "'");
                }
            }
        }

        /// <summary>
        /// Analyse contents of a page.
        /// 
        /// 7.8.2 Content Streams
        /// The value of Contents shall be either a stream (see 7.3.8, "Stream Objects") or an array of streams; 
        /// the effect shall be as if all of the streams in the array were concatenated, in order, to form a single stream.
        /// Conforming readers shall accept arrays of any length, including zero (empty array) and one.
        /// </summary>
        /// <param name="contents"></param>
        /// <param name="env"></param>
        private PageResult AnalysePageContents(PdfObject contents, PageTreeWalkEnv env)
        {
            var result = new PageResult {PaperSize = env.PaperSize, Rotate = env.Rotate ?? 0};
            if (contents == null)
            {
                result.IsEmpty = true;
                return result;
            }

            // usualy an ObjectReference (->stream->array), 
            object contentsNumber = null;
            // At most four chained references are followed. A deeper chain leaves a reference that
            // fails the stream and array checks below and throws. contentsNumber keeps the last
            // reference's number.
            for (int i = 0; i < 4; i++)
            {
                var reference = contents as PdfObjectReference;
                if (reference == null)
                {
                    break;
                }
                contentsNumber = reference.ObjectNumber;
                contents = Resolve(reference, true).Object;
            }

            var stream = contents as PdfStreamObject;// single content stream
            if (stream != null)
            {
                // 7.8.1 General
                // A content stream is a stream object whose data consists of a sequence of instructions describing the graphical elements to be painted on a page.

                using (var originContentStream = stream.GetStreamDecoded(env.Resolver))
                {
                    var contentResult = PageAnalyser.AnalysePageContent(originContentStream, env, _extractText);
                    result.IsColor |= contentResult.IsColor;
                    result.Remark = contentResult.Remark;
                    result.Text = contentResult.Text;
                }
            }
            else
            {
                var contentArray = contents as PdfArrayObject; // multiple content stream
                if (contentArray != null)
                {
                    // Only arrays reached through a reference are tracked, because direct arrays
                    // have no number. This stops an array that contains itself.
                    if (contentsNumber != null && !_contentsPath.Add(contentsNumber))
                    {
                        throw new InvalidOperationException($"PdfAnalyser.WalkPageTree - Page contents array {contentsNumber} refers back to itself.");
                    }
                    try
                    {
                        foreach (var contentItem in contentArray.Objects)
                        {
                            // Each item uses the same environment. The remark of the last coloured
                            // item wins, and item texts are joined with CRLF.
                            var contentResult = AnalysePageContents(contentItem, env);
                            if (contentResult.IsColor)
                            {
                                result.IsColor = true;
                                result.Remark = contentResult.Remark;
                            }
                            if (contentResult.Text != null)
                            {
                                result.AddText(contentResult.Text + "\r\n");
                            }
                        }
                    }
                    finally
                    {
                        if (contentsNumber != null)
                        {
                            _contentsPath.Remove(contentsNumber);
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("PdfAnalyser.WalkPageTree - Page contents can only be array or stream.");
                }
            }
            return result;
        }

        /// <summary>
        /// Try to location details for a paper size
        /// </summary>
        /// <param name="dict"></param>
        private PaperSize GetPaperSizeFromDictionary(PdfDictionaryObject dict)
        {
            var box = dict?.GetItemAsFloatArray("/MediaBox");
            if (box != null && box.Length == 4)
            {
                // Abs allows corners in either order, e.g. [0 0 595 842] gives 595 x 842 pt, which
                // is A4 portrait.
                float width = Math.Abs(box[2] - box[0]);
                float height = Math.Abs(box[3] - box[1]);

                return PaperSize.GetPaperSizeByDTP(width, height);
            }

            return null;
        }

        /// <summary>
        /// Get the value of a string
        /// </summary>
        /// <returns></returns>
        private string GetString(PdfObject obj)
        {
            var so = obj as PdfStringObject;
            if (so == null)
            {
                var or = obj as PdfObjectReference;
                if (or == null)
                {
                    return null;
                }
                // Strings may be stored indirectly, so references are resolved until a string or a
                // non-string is reached; a chain that comes back to a reference seen before ends
                // with null.
                return GetString(_xrefMap.Dereference(or));
            }

            return so.Value;
        }
        #endregion
    }
}
