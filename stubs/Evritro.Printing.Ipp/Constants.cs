// Stand-in for the maker's IPP library: protocol constants.
using System;

namespace Evritro.Printing.Ipp
{
    public static partial class Constants
    {
        /// <summary>Version used when a printer reports no "ipp-versions-supported".</summary>
        public static readonly Version IppDefaultVersion = new Version(1, 1);
    }
}
