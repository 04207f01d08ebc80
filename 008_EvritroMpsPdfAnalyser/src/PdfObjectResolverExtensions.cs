/*
 * Follows PDF indirect references through an IPdfObjectResolver. Dereference resolves repeatedly
 * while the result is itself a reference and returns null if a reference repeats.
 * DereferenceIfNeeded passes non-references through unchanged. DereferenceTo also filters the
 * result by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritro.Mps.PdfAnalyser
{
    public static class PdfObjectResolverExtensions
    {
        #region Public Methods

        public static PdfObject Dereference(this IPdfObjectResolver resolver, PdfObjectReference objRef)
        {
            // The visited list is only created once a chain of references appears, so a single
            // lookup allocates nothing.
            List<PdfObjectReference> references = null;

            while (true)
            {
                var wrapper = resolver.Resolve(objRef);
                var result = wrapper?.Object;
                if (result is PdfObjectReference nextObjRef)
                {
                    references = references ?? new List<PdfObjectReference> { objRef };
                    // For example, 1 resolves to 2 and 2 resolves back to 1. The list holds 1 and
                    // 2, the repeated 1 is found and null is returned instead of looping forever.
                    if (references.Any(x => x.Equals(nextObjRef))) return null; // already processed reference
                    references.Add(nextObjRef);
                    objRef = nextObjRef;
                    continue;
                }

                // A null wrapper or null object from the resolver also ends here as null.
                return result;
            }
        }

        public static PdfObject DereferenceIfNeeded(this IPdfObjectResolver resolver, PdfObject obj)
        {
            if (obj is PdfObjectReference objRef)
                return Dereference(resolver, objRef);
            else
                return obj;
        }

        public static T DereferenceTo<T>(this IPdfObjectResolver resolver, PdfObject obj) where T : PdfObject
        {
            if (obj is T typedObj)
                return typedObj;

            if (obj is PdfObjectReference objRef)
                return Dereference(resolver, objRef) as T;

            // Null is returned when obj is neither T nor a reference, and the 'as T' above also
            // gives null when the resolved object has another type.
            return null;
        }

        #endregion
    }
}
