// Stand-in for the maker's IPP library: "ipp-versions-supported" as versions, in the printer's order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evritro.Printing.Ipp.Standard.PrinterStatus
{
    public class VersionsSupported : IEnumerable<Version>
    {
        private readonly IReadOnlyList<Version> _versions;

        public VersionsSupported(IReadOnlyList<Version> versions)
        {
            _versions = versions;
        }

        public IEnumerator<Version> GetEnumerator() => _versions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
