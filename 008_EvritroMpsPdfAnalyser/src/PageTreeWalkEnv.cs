/*
 * Carries the context of a walk through the page tree and nested forms. Every level shares one
 * resolver, one page list and one XObject color cache. Each level has its own paper size, rotation
 * and resource dictionary, linked to the level above it. Paper size, rotation and resource lookups
 * fall back to the parent chain when the current level does not define them.
 */
using System.Collections.Generic;

namespace Evritro.Mps.PdfAnalyser {
    public class PageTreeWalkEnv {
        
        /// <summary>
        /// The root env throws on a null resolver. The resource object may be a direct dictionary
        /// or anything the resolver can turn into one.
        /// </summary>
        public PageTreeWalkEnv(IPdfObjectResolver rootResolver, PaperSize paperSize = null, int? rotate = null, PdfObject resourceObject = null) {
            Parent = null;
            Resolver = rootResolver ?? throw new System.ArgumentNullException(nameof(rootResolver));
            Pages = new List<PageResult>();
            CachedXObjectColorResult = new Dictionary<string, bool>();
            _paperSize = paperSize;
            _rotate = rotate;
            _resourceDictionary = resourceObject as PdfDictionaryObject ?? Resolver?.DereferenceTo<PdfDictionaryObject>(resourceObject);
        }

        /// <summary>
        /// A child env shares its parent's page list and cache instances, so pages and verdicts
        /// added at any level are seen by all levels.
        /// </summary>
        public PageTreeWalkEnv(PageTreeWalkEnv parent, PaperSize paperSize = null, int? rotate = null, PdfObject resourceObject = null) {
            Parent = parent;
            Resolver = parent.Resolver;
            Pages = parent.Pages;
            CachedXObjectColorResult = Parent.CachedXObjectColorResult;
            _paperSize = paperSize;
            _rotate = rotate;
            _resourceDictionary = resourceObject as PdfDictionaryObject ?? Resolver?.DereferenceTo<PdfDictionaryObject>(resourceObject);
        }
        
        protected PageTreeWalkEnv Parent { get; }
        public IPdfObjectResolver Resolver { get; }
        public List<PageResult> Pages { get; }
        public Dictionary<string, bool> CachedXObjectColorResult { get; }

        private readonly PaperSize _paperSize;
        public PaperSize PaperSize => _paperSize ?? Parent?.PaperSize;

        private readonly int? _rotate;
        /// <summary>
        /// Only null defers to the parent; an explicit 0 at this level is kept.
        /// </summary>
        public int? Rotate => _rotate == null ? Parent?.Rotate : _rotate;

        private readonly PdfDictionaryObject _resourceDictionary;

        public void AddPage(PageResult page) {
            Pages.Add(page);
        }

        /// <summary>
        /// The nearest level whose resource dictionary holds the name wins, and a reference found
        /// there is dereferenced before it is returned.
        /// </summary>
        public PdfObject GetResourceItem(string name) {
            var item = _resourceDictionary?.GetItem(name);
            if (item is PdfObjectReference objRef) {
                return Resolver?.Dereference(objRef);
            }
            return item ?? Parent?.GetResourceItem(name);
        }

        /// <summary>
        /// A name value, such as a plain device space, is returned as it is. Any other value is
        /// dereferenced to an array. If this level has no /ColorSpace entry for the name, the
        /// search moves on to the parent.
        /// </summary>
        public PdfObject SearchColorSpaceInResources(string name) {
            var item = Resolver?.DereferenceTo<PdfDictionaryObject>(_resourceDictionary?.GetItem("/ColorSpace"))?.GetItem(name);
            if (item is PdfNameObject nameObj) {
                return nameObj;
            }

            if (item != null) {
                return Resolver?.DereferenceTo<PdfArrayObject>(item);
            }

            return Parent?.SearchColorSpaceInResources(name);
        }


        public PdfStreamObject SearchXObjectInResources(string name)
        {
            // Returns null when no level's /XObject dictionary has the name, and IsColorXObject
            // treats that as non-color.
            return Resolver?.DereferenceTo<PdfStreamObject>(FindXObjectItem(name));
        }

        // The entry of this name, as it stands (an object reference), in the nearest resources that hold it.
        private PdfObject FindXObjectItem(string name) {
            return Resolver.DereferenceTo<PdfDictionaryObject>(_resourceDictionary?.GetItem("/XObject"))?.GetItem(name) ?? Parent?.FindXObjectItem(name);
        }

        public void SetCacheXObjectColorResult(string xObjName, bool isColor) {
            CachedXObjectColorResult[GetXObjectKey(xObjName)] = isColor;
        }

        public bool? GetCachedXObjectColorResult(string xObjName) {
            return CachedXObjectColorResult.TryGetValue(GetXObjectKey(xObjName), out var result) ? result : (bool?)null;
        }

        // The object reference the name stands for, so equal names in other resources do not share an entry.
        private string GetXObjectKey(string name) {
            // A name that no level can resolve falls back to the name itself as its key.
            return FindXObjectItem(name)?.ToString() ?? name;
        }
    }
}
